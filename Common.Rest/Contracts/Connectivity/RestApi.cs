using Newtonsoft.Json;
using Common.Contracts.Sync;
using Common.Services;
using Common.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Base API that resolves request objects to operations through a lazily built type map.
    /// </summary>
    public abstract class RestApi : IRestApi
    {
        public abstract string Name { get; }
        public abstract Uri BaseUri { get; }
        public abstract bool IsOnline { get; }

        protected Dictionary<Type, IRestOperationPartMapper> ResourceMap { get; private set; }

        /// <summary>
        /// Accepts either an instance or a Type; for a Type a default instance is created, so
        /// mapped types need a public parameterless constructor.
        /// </summary>
        public async Task<RestOperation> ResolveOperationAsync(object obj)
        {
            // lazy initatiate resource map 
            if (ResourceMap == null)
            {
                // Built on first use only; concurrent first calls may each build a map, and a map is
                // shared only once it is filled.
                var map = new Dictionary<Type, IRestOperationPartMapper>();
                await CreateResourceMapAsync(map);
                ResourceMap = map;
            }


            var type = obj as Type;
            if (type != null)
            {
                obj = Activator.CreateInstance(type);
            }
            else
            {
                type = obj.GetType();
            }

            // if we can handle the type, use the resource map
            if (ResourceMap.ContainsKey(type))
            {
                return (await ResourceMap[type].GetOperationPartAsync(obj)).AsOperation(this.BaseUri);
            }

            return null;
        }

        protected abstract Task CreateResourceMapAsync(IDictionary<Type, IRestOperationPartMapper> map);

        public virtual RestApiConfiguration Configuration { get; } = new RestApiConfiguration();
    }
}
