using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Routing tests over the IRestApi instances registered with DependencyResolver, for
    /// dispatchers that choose between the REST handlers and local ones.
    /// </summary>
    public static class RestApiHelpers
    {
        /// <summary>
        /// True when any API must handle the query now, the rule of
        /// ServiceProviderRestAwareQueryDispatcher; the result type does not change it.
        /// </summary>
        public static Task<bool> MustHandleQuery(object query, Type resultType)
        {
            return Task.FromResult(RestApis.Any(x => x.MustHandle(query)));
        }

        /// <summary>
        /// True when any API maps the command, online or not, the rule of
        /// ServiceProviderRestAwareCommandDispatcher; the REST handler then sends or queues it.
        /// </summary>
        public static async Task<bool> MustHandleCommand(object command)
        {
            foreach (var api in RestApis)
            {
                if (await api.CanHandleAsync(command))
                    return true;
            }

            return false;
        }

        private static IEnumerable<IRestApi> RestApis => DependencyResolver.GetServices<IRestApi>();
    }
}
