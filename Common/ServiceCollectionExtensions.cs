/*
 * Registers the messaging, validation, caching and repository types with
 * Microsoft.Extensions.DependencyInjection. AddCommonServices adds the dispatchers and the shared
 * event aggregator. The AddService and AddServices overloads scan assemblies and register the
 * public concrete classes that close each handler and validator interface. The repository helpers
 * close an open generic repository over entity types and register it under up to three interfaces,
 * and ExecuteScopedDelegate runs async work inside a fresh scope.
 */
using Common.Caching;
using Common.Commands;
using Common.Data;
using Common.Events;
using Common.Queries;
using Common.Validation;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Common
{
    public static class ServiceCollectionExtensions
    {
        #region Instance Methods

        public static IServiceCollection AddCommonServices(this IServiceCollection services)
        {
            services.AddScoped<IValidationDispatcher, DependencyResolverValidationDispatcher>();
            services.AddScoped<IEventDispatcher, EventDispatcher>();
            // The existing EventAggregator.Default instance is registered, so every resolution in
            // every scope gets that same object.
            services.AddSingleton<IEventAggregator>(EventAggregator.Default);
            services.AddScoped<IQueryDispatcher, DependencyResolverQueryDispatcher>();
            services.AddScoped<ICommandDispatcher, DependencyResolverCommandDispatcher>();

            return services;
        }

        public static IServiceCollection AddService<TService>(this IServiceCollection services, Action<IServiceCollection> additionalRegistrations = null)
        {
            return services.AddService(typeof(TService), additionalRegistrations);
        }

        /// <summary>
        /// Scans the whole assembly that declares the given type, not just the type itself.
        /// </summary>
        public static IServiceCollection AddService(this IServiceCollection services, Type type, Action<IServiceCollection> additionalRegistrations = null)
        {
            return services.AddService(type.Assembly, additionalRegistrations);
        }

        public static IServiceCollection AddService(this IServiceCollection services, Assembly assembly, Action<IServiceCollection> additionalRegistrations = null)
        {
            return services.AddServices(new Assembly[] { assembly }, additionalRegistrations);
        }

        public static IServiceCollection AddServices(this IServiceCollection services, Assembly[] assemblies, Action<IServiceCollection> additionalRegistrations = null)
        {
            services.RegisterOpenGenericInterface(typeof(IEventHandler<>), assemblies);
            services.RegisterOpenGenericInterface(typeof(IEventHandlerAsync<>), assemblies);

            services.RegisterOpenGenericInterface(typeof(ICommandHandler<>), assemblies);
            services.RegisterOpenGenericInterface(typeof(ICommandHandlerAsync<>), assemblies);

            services.RegisterOpenGenericInterface(typeof(IValidator<>), assemblies);
            services.RegisterOpenGenericInterface(typeof(IValidatorAsync<>), assemblies);

            services.RegisterOpenGenericInterface(typeof(ICommandHandler<,>), assemblies);
            services.RegisterOpenGenericInterface(typeof(ICommandHandlerAsync<,>), assemblies);

            services.RegisterOpenGenericInterface(typeof(IQueryHandler<,>), assemblies);
            services.RegisterOpenGenericInterface(typeof(IQueryHandlerAsync<,>), assemblies);

            // Extra registrations run after scanning. The default container resolves a single
            // service to the last registration for its type, so these can replace a scanned
            // handler.
            if (additionalRegistrations != null)
            {
                additionalRegistrations(services);
            }

            return services;
        }

        public static IServiceCollection RegisterOpenGenericInterface(this IServiceCollection services, Type interfaceType, params Assembly[] assemblies)
        {
            // Keeps public non-abstract classes, top-level or nested, that implement at least one
            // closed form of interfaceType, for example OrderCreatedHandler :
            // IEventHandler<OrderCreated> for typeof(IEventHandler<>).
            var types = assemblies.SelectMany(x => x.GetTypes()
                .Where(y => y.GetInterfaces().Any(z => (z.IsGenericType && (z.GetGenericTypeDefinition() == interfaceType) && (y.IsPublic || y.IsNestedPublic) && ((y.IsClass == true) && (y.IsInterface == false) && (y.IsAbstract == false))))));

            foreach (var type in types)
            {
                // A class that implements several closed forms gets one registration for each.
                // Interfaces whose arguments include an open type parameter have a null FullName
                // and are excluded, so a generic Handler<T> : IEventHandler<T> is not registered.
                var handlerInterfaces = type.GetInterfaces().Where(x => x.IsGenericType && (x.GetGenericTypeDefinition().IsAssignableFrom(interfaceType)) && !(x.GetGenericArguments().Any(y => string.IsNullOrEmpty(y.FullName))));
                foreach (var instanceType in handlerInterfaces)
                {
                    // Rebuilds the closed interface from its arguments and registers it as
                    // transient, so each resolution builds a new handler. Several handlers for the
                    // same message all appear when IEnumerable of that interface is resolved.
                    services.AddTransient(interfaceType.MakeGenericType(instanceType.GetGenericArguments()), type);
                }
            }
            return services;
        }

        public static IServiceCollection AddRepositoryTypesByNamespace<T>(this IServiceCollection services, Type concreteType, bool readRepository = true, bool dataOptimizedRepository = true, bool repository = true, Func<Type, bool> filter = null) where T : class
        {
            var ns = typeof(T).Namespace;

            // Only public classes in exactly T's namespace are taken, so sub-namespaces are
            // excluded; filter narrows the set further when one is given.
            var types = typeof(T).Assembly.GetTypes().Where(x => x.Namespace == ns && (x.IsPublic || x.IsNestedPublic) && (x.IsClass == true) && ((filter == null) || (filter(x) == true)));

            foreach (var type in types)
            {
                services.AddRepositoryFor(type, concreteType, readRepository, dataOptimizedRepository, repository);
            }

            return services;
        }

        public static IServiceCollection AddRepositoryFor(this IServiceCollection services, Type type, Type repositoryType, bool readRepository = true, bool dataOptimizedRepository = true, bool repository = true)
        {
            // repositoryType must be an open generic with one type parameter, such as
            // Repository<>, because it is closed over type for each interface. Each enabled
            // interface is a separate scoped registration, so each resolves its own instance
            // within a scope.
            if (readRepository)
            {
                services.AddScoped(typeof(IReadRepository<>).MakeGenericType(type), repositoryType.MakeGenericType(type));
            }
            if (dataOptimizedRepository)
            {
                services.AddScoped(typeof(IDataOptimizedRepository<>).MakeGenericType(type), repositoryType.MakeGenericType(type));
            }
            if (repository)
            {
                services.AddScoped(typeof(IRepository<>).MakeGenericType(type), repositoryType.MakeGenericType(type));
            }

            return services;
        }

        public static IServiceCollection AddRepositoryFor<T>(this IServiceCollection services, Type concreteType, bool readRepository = true, bool dataOptimizedRepository = true, bool repository = true) where T : class
        {
            // Makes the same registrations as the Type-based overload, taking the entity type from
            // T.
            var type = typeof(T);

            if (readRepository)
            {
                services.AddScoped(typeof(IReadRepository<>).MakeGenericType(type), concreteType.MakeGenericType(type));
            }
            if (dataOptimizedRepository)
            {
                services.AddScoped(typeof(IDataOptimizedRepository<>).MakeGenericType(type), concreteType.MakeGenericType(type));
            }
            if (repository)
            {
                services.AddScoped(typeof(IRepository<>).MakeGenericType(type), concreteType.MakeGenericType(type));
            }

            return services;
        }

        public static IServiceCollection AddDistributedCache(this IServiceCollection services, Action<IServiceCollection> action = null)
        {
            // The callback runs before the cache service is registered, so it can add further
            // registrations to the same collection.
            if (action != null)
            {
                action(services);
            }

            // The factory runs when IDistributedCacheService is first resolved and passes whatever
            // IDistributedCache is then registered, or null if there is none; as a singleton, that
            // instance lasts for the provider's lifetime.
            services.AddSingleton<IDistributedCacheService>(sp => new DistributedCacheService(sp.GetService<IDistributedCache>()));

            return services;
        }

        public static void ExecuteScopedDelegate(this IServiceProvider provider, Func<IServiceScope, Task> optionsBuilder = null)
        {
            using (var scope = provider.CreateScope())
            {
                // A null delegate still creates and disposes a scope and does nothing else.
                if (optionsBuilder == null)
                {
                    return;
                }

                // Blocks until the task completes, so scoped services stay alive for the whole
                // delegate and are disposed when the using block ends; GetResult rethrows the
                // task's exception without wrapping it.
                optionsBuilder(scope).GetAwaiter().GetResult();
            }
        }

        #endregion Instance Methods
    }
}
