/*
 * Adapts an IServiceProvider to IDependencyResolver by forwarding every lookup to the wrapped
 * provider, so services registered with Microsoft.Extensions.DependencyInjection can be resolved
 * through it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Common
{
    public class ServiceProviderDependencyResolver : IDependencyResolver, IServiceProvider
    {
        #region Fields
        private readonly IServiceProvider _serviceProvider;
        #endregion Fields

        #region Constructors

        public ServiceProviderDependencyResolver(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
        }

        #endregion Constructors

        #region Instance Methods

        public object GetService(Type type)
        {
            return this._serviceProvider.GetService(type);
        }

        public IEnumerable<object> GetServices(Type type)
        {
            // The DependencyInjection GetServices extension resolves IEnumerable of the requested
            // type, so every registration for it is returned.
            return this._serviceProvider.GetServices(type);
        }

        #endregion Instance Methods
    }
}
