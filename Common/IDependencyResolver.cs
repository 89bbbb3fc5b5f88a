/*
 * Looks up one service or all services for a type, extending IServiceProvider.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;

    public interface IDependencyResolver : IServiceProvider
    {
        object GetService(Type type);
        IEnumerable<object> GetServices(Type type);
    }
}
