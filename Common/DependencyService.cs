/*
 * Static entry point that pairs registration with lookup. SetService stores an IDependencyService
 * factory and hands the same factory or instance to DependencyResolver, so the service also acts
 * as the IServiceProvider there. Lookups check that a service is set and then delegate to
 * DependencyResolver, while Register calls go to Current. Current invokes the factory on every
 * access, so registrations and later lookups reach the same container only when the factory keeps
 * returning one instance.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public static class DependencyService
    {
        /// <summary>
        /// You can use the service resolver of your choice here.
        /// The default resolver provided with Xamarin cannot directly register a type of interface.
        /// You may choose to write your own or use any third party libs such as TinyIoc or Autofac.
        /// </summary>
        private static Func<IDependencyService> _serviceFactory;

        public static void SetService(Func<IDependencyService> serviceFactory)
        {
            _serviceFactory = serviceFactory;
            // Passes the same factory on, so both statics resolve through one source.
            DependencyResolver.SetResolver(serviceFactory);
        }
        public static void SetService(IDependencyService service)
        {
            _serviceFactory = () => service;
            DependencyResolver.SetResolver(service);
        }
        public static IDependencyService Current => _serviceFactory?.Invoke();

        private static void IsServiceSet()
        {
            // Checks only this class's factory. DependencyResolver repeats its own check during
            // the lookup.
            if (Current == null) throw new InvalidOperationException("SetService needs to be set");
        }

        public static T GetService<T>() where T : class
        {
            IsServiceSet();
            return DependencyResolver.GetService<T>();
        }

        public static object GetService(Type type)
        {
            IsServiceSet();
            return DependencyResolver.GetService(type);
        }

        public static IEnumerable<object> GetServices(Type type)
        {
            IsServiceSet();
            return DependencyResolver.GetServices(type);
        }
        
        public static IEnumerable<T> GetServices<T>() where T : class
        {
            IsServiceSet();
            return DependencyResolver.GetServices<T>();
        }

        public static void Register<TFrom, TTo>(string name = null)
            where TFrom : class where TTo : class, TFrom
        {
            IsServiceSet();
            // Each Register overload fetches Current afresh and forwards the optional name
            // unchanged.
            Current.Register<TFrom, TTo>(name);
        }
        public static void Register(Type from, Type to, string name = null)
        {
            IsServiceSet();
            Current.Register(from, to, name);
        }

        public static void Register<T>(T implementation, string name = null) where T : class
        {
            IsServiceSet();
            Current.Register(implementation, name);
        }

        public static void Register<T>(Func<IDependencyResolver, T> implementationFactory, string name = null) where T : class
        {
            IsServiceSet();
            Current.Register(implementationFactory, name);
        }
    }
}
