/*
 * Adapts the Simple Injector container to the shared IDependencyService interface. Each lookup
 * first checks static caches of types that have failed before, then blocks until the ready check
 * passes, then asks the container. A failed lookup is recorded and answered with null or an empty
 * array instead of an exception. The caches are static, so a failure recorded by one instance
 * applies to every instance for the rest of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using SimpleInjector;

namespace Mobile
{
    public class SimpleInjectorDependencyService : IDependencyService
    {
        private readonly Container _container;
        private Func<bool> _isReady;
        /// <summary>
        /// Single and collection failures are tracked separately, so a type that failed as a single
        /// service is still tried as a collection.
        /// </summary>
        private static ConcurrentBag<Type> unResolvableSingles = new ConcurrentBag<Type>();
        private static ConcurrentBag<Type> unResolvableCollections = new ConcurrentBag<Type>();
        public SimpleInjectorDependencyService(Container container, Func<bool> isReady)
        {
            _container = container;
            _isReady = isReady;
        }

        private bool Exists(Type t, string name = null)
        {
            return true;
        }

        /// <summary>
        /// Sleeps the calling thread in 20 ms steps until the ready check returns true, with no
        /// time limit.
        /// </summary>
        private void WaitReady()
        {
            while (!_isReady())
            {
                Thread.Sleep(20);
            }
        }

        public T GetService<T>() where T : class
        {
            if (unResolvableSingles.Contains(typeof(T)))
            {
                return null;
            }
            var exists = Exists(typeof(T));
            if (!exists)
            {
                return null;
            }
            WaitReady();
            try
            {
                return _container.GetInstance<T>();
            }
            catch (Exception e)
            {
                // From now on, requests for this type return null at once without asking the
                // container again.
                unResolvableSingles.Add(typeof(T));
                return default(T);
            }
        }

        public object GetService(Type type)
        {
            if (unResolvableSingles.Contains(type))
            {
                return null;
            }
            var exists = Exists(type);
            if (!exists)
            {
                return null;
            }

            WaitReady();
            try
            {
                return _container.GetInstance(type);
            }
            catch (Exception e)
            {
                unResolvableSingles.Add(type);
                return default(Object);
            }

        }

        public IEnumerable<object> GetServices(Type type)
        {
            if (unResolvableCollections.Contains(type))
            {
                return new object[0];
            }
            var exists = Exists(type);
            if (!exists)
            {
               return new object[0];
            }
            WaitReady();
            try
            {
              // Simple Injector returns a lazy sequence here, so an error while building one of
              // its elements is raised as the caller enumerates, outside this try.
              return _container.GetAllInstances(type);
            }
            catch (Exception e)
            {
                unResolvableCollections.Add(type);
                return new object[0];
            }
        }

        public IEnumerable<T> GetServices<T>() where T : class
        {
            if (unResolvableCollections.Contains(typeof(T)))
            {
              return   new T[0];
            }
            var exists = Exists(typeof(T));
            if (!exists)
            {
                return new T[0]; 
            }
            WaitReady();
            try
            {
                return _container.GetAllInstances<T>();
            }
            catch (Exception e)
            {
                unResolvableCollections.Add(typeof(T));
                return new T[0];
            }
        }

        /// <summary>
        /// Simple Injector rejects new registrations once the container has resolved a service, so
        /// these methods only work during setup.
        /// </summary>
        public void Register(Type @from, Type to, string name = null)
        {
            _container.Register(@from, to);
        }

        public void Register<T>(T implementation, string name = null) where T : class
        {
            _container.RegisterInstance(typeof(T), implementation);
        }

        public void Register<T>(Func<IDependencyResolver, T> implementationFactory, string name = null) where T : class
        {
            // The factory receives this service as its resolver and runs under the container's
            // default lifestyle, which the configuration sets to transient.
            _container.Register(() => implementationFactory(this));
        }

        public void Register<TFrom, TTo>(string name) where TFrom : class where TTo : class, TFrom
        {
            _container.Register<TFrom, TTo>();
        }
    }



}
