/*
 * Forwards single and multiple service lookups unchanged to the static DependencyResolver, giving
 * an IDependencyResolver instance over that shared container.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Contracts.Commands;
using Common.Events;
using Common.Services;
using Common.Xamarin.Forms.Authentication.Contracts.Events;

namespace Mobile.Handlers
{
    public class OfflineQueryHandlerResolver : IDependencyResolver
    {
        public object GetService(Type type)
        {
            return DependencyResolver.GetService(type);
        }

        public IEnumerable<object> GetServices(Type type)
        {
            return DependencyResolver.GetServices(type);
        }
    }
}
