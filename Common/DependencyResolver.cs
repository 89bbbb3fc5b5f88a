/*
 * Static service locator over an IServiceProvider. SetResolver stores a factory, and each lookup
 * calls it through Current, checks that it returned a provider, and asks that provider for the
 * service. When nothing is registered, the lookup falls back to a default the caller passed in.
 * Current invokes the factory on every access, so the factory runs twice per lookup: once for the
 * check and once for the call. DependencyResolverExtensions adds typed and exception-swallowing
 * wrappers on IDependencyResolver.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class DependencyResolver
    {
        /// <summary>
        /// This what you need to set up for your App or your Test Project
        /// Ex. public static void BaseSetUp( Func<IServiceProvider> resolver = null) => DependencyResolver.SetResolver(resolver);
        /// </summary>
        private static Func<IServiceProvider> _resolverFactory;

        public static void SetResolver(Func<IServiceProvider> resolverFactory)
        {
            // Replaces any earlier resolver. Nothing is resolved until the first lookup.
            _resolverFactory = resolverFactory;
        }
        public static void SetResolver(IServiceProvider resolver)
        {
            _resolverFactory = () => resolver;
        }

        public static IServiceProvider Current => _resolverFactory?.Invoke();

        private static void IsResolverSet()
        {
            // Runs before each lookup, so an unset factory, or one that returns null, shows up as
            // InvalidOperationException rather than a null reference.
            if (Current == null) throw new InvalidOperationException("SetResolver needs to be set");
        }
        public static T GetService<T>(T defaultInstance = null) where T : class
        {
            // Refuses a Type given as the default so it is not mistaken for the service type. The
            // non-generic overload is the one that looks up by Type.
            if (defaultInstance is Type) throw new InvalidOperationException("incorrect GetService overload, please use GetService(Type type)");
            IsResolverSet();

            var retVal = Current.GetService<T>();
            // An unregistered service yields the default, which is null unless one was given.
            return retVal ?? defaultInstance;
        }

        /// <summary>
        /// Without it, a call with only a type binds to the generic overload, which refuses a Type.
        /// </summary>
        public static object GetService(Type type) => GetService(type, null);

        public static object GetService(Type type, object defaultInstance = null)
        {
            IsResolverSet();
            return Current.GetService(type) ?? defaultInstance;
        }

        public static IEnumerable<object> GetServices(Type type)
        {
            IsResolverSet();
            return Current.GetServices(type);
        }
        public static IEnumerable<T> GetServices<T>() where T : class
        {
            IsResolverSet();
            // Keeps only the entries that are T, dropping anything else instead of failing the
            // cast.
            return Current.GetServices(typeof(T)).Where(x => x is T).Cast<T>();
        }
    }
    public static class DependencyResolverExtensions
    {
        //GetService
        public static T GetService<T>(this IDependencyResolver resolver)
        {
            // The cast throws if the resolved object is not a T.
            return (T)resolver.GetService(typeof(T));
        }

        //GetServices
        public static IEnumerable<T> GetServices<T>(this IDependencyResolver resolver)
        {
            return resolver.GetServices(typeof(T)).Where(x => x is T).Cast<T>();
        }

        //TryGetService
        public static T TryGetService<T>(this IDependencyResolver resolver, T defaultValue = default(T))
        {
            // Any exception from the lookup is swallowed and defaultValue is returned.
            try
            {
                return resolver.GetService<T>();
            }
            catch
            {
                return defaultValue;
            }
        }

        //TryGetServices
        public static IEnumerable<T> TryGetServices<T>(this IDependencyResolver resolver, params T[] defaultValue)
        {
            // When no defaults are passed, the fallback is an empty array.
            try
            {
                return resolver.GetServices<T>();
            }
            catch
            {
                return defaultValue;
            }
        }
        public static IEnumerable<T> TryGetServices<T>(this IDependencyResolver resolver, IEnumerable<T> defaultValue = null)
        {
            try
            {
                return resolver.GetServices<T>();
            }
            catch
            {
                // A null fallback becomes an empty sequence, so the catch never returns null.
                return defaultValue ?? Enumerable.Empty<T>();
            }
        }
    }
}
