/*
 * Resolves services from a service provider. When the provider returns null for a command-handler
 * interface, it builds a RestCommandHandler<> for that command type instead. The provider comes
 * from the constructor or, when none is given, from DependencyResolver.Current on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Commands;
using Common.Handlers.Commands;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Contracts.Commands
{
    public class RestCommandHandlerResolver : IDependencyResolver
    {
        private IServiceProvider _provider;

        private IServiceProvider Provider
        {
            get
            {
                // A null provider is replaced by DependencyResolver.Current the first time
                // Provider is read, and that value is then kept.
                if (this._provider == null)
                    this._provider = DependencyResolver.Current;
                return _provider;
            }
        }

        public RestCommandHandlerResolver(IServiceProvider provider = null)
        {
            _provider = provider;
        }

        public object GetService(Type type)
        {
            var instance = Provider.GetService(type);
            if (instance == null)
            {
                if (type.IsAssignableToGenericType(typeof(ICommandHandler<>)) || type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<>)))
                {
                    var delegateWrapperType = typeof(RestCommandHandler<>).MakeGenericType(type.GenericTypeArguments);
                    instance = Provider.AsSelf(delegateWrapperType);
                }
                else if (type.IsAssignableToGenericType(typeof(ICommandHandler<,>)) || type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<,>)))
                {
                    // For two-argument handler interfaces only the first generic argument is used,
                    // so the response type is dropped; for example, ICommandHandler<Foo, Bar>
                    // yields RestCommandHandler<Foo>.
                    var commandType = type.GenericTypeArguments.First();
                    var delegateWrapperType = typeof(RestCommandHandler<>).MakeGenericType(commandType);
                    instance = Provider.AsSelf(delegateWrapperType);
                }
            }

            return instance;
        }

        public IEnumerable<object> GetServices(Type type)
        {
            return Provider.GetServices(type);
        }
    }
}
