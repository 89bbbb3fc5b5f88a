/*
 * Registers type-to-type mappings, fixed instances or factories, each optionally under a name.
 */
namespace Common
{
    using System;

    public interface IDependencyService : IDependencyResolver
    {
        /// <summary>
        /// TTo must derive from or implement TFrom, which is checked at compile time.
        /// </summary>
        void Register<TFrom, TTo>(string name = null)
            where TFrom : class
            where TTo : class, TFrom;

        void Register(
            Type from,
            Type to,
            string name = null);

        void Register<T>(T implementation, string name = null)
            where T : class;

        void Register<T>(Func<IDependencyResolver, T> implementationFactory, string name = null)
            where T : class;
    }
}
