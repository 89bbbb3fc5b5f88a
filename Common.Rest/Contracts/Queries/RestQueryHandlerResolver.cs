/*
 * Resolves services through DependencyResolver, but swaps any requested query-handler interface
 * for RestQueryHandlerAsync<,> closed over the same two type arguments. For example,
 * IQueryHandler<Q, R> is answered with RestQueryHandlerAsync<Q, R>. Other types, and every
 * GetServices call, pass straight through.
 */
using System;
using Common.Queries;
using Common.Handlers.Queries;

namespace Common.Contracts.Queries
{
    public class RestQueryHandlerResolver : IDependencyResolver
    {
        public object GetService(Type type)
        {
            // First try resolving handler using Rest, before giving control back to the application/DI container
            if (type.IsAssignableToGenericType(typeof(IQueryHandler<,>)) || type.IsAssignableToGenericType(typeof(IQueryHandlerAsync<,>)))
            {
                return DependencyResolver.GetService(typeof(RestQueryHandlerAsync<,>).MakeGenericType(type.GenericTypeArguments), null);
            }

            return DependencyResolver.GetService(type, null);
        }

        public System.Collections.Generic.IEnumerable<object> GetServices(Type type)
        {
            return DependencyResolver.GetServices(type);
        }
    }
}
