/*
 * Registers the REST client stack in a dependency-injection container. AddRestApis first adds the
 * shared REST services, then scans the given assemblies for classes assignable to IRestApi and
 * registers each one, with scoped lifetime, under the interfaces it implements.
 * AddCommonRestServices builds IRestService from whatever mappers and handler factories are
 * registered when it is resolved. It then ends by handing this assembly to AddServices.
 */
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Queries;
using Common.Handlers.Queries;
using Common.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using dim = Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Reflection;
using System.Net.Http;

namespace Common
{
    public static partial class RestServiceCollectionExtensions
    {
        public static dim::IServiceCollection AddRestApis(this dim::IServiceCollection services, params Assembly[] assemblies)
        {
            // Goes first so the shared services exist before any API class is added; a second call
            // is harmless because AddCommonRestServices returns early once IRestService is
            // present.
            AddCommonRestServices(services);

            services.Scan(x => x.FromAssemblies(assemblies)
                                .AddClasses(classes => classes.AssignableTo(typeof(IRestApi)))
                                .AsImplementedInterfaces()
                                .WithScopedLifetime());

            return services;
        }

        /// <summary>
        /// Registers, once per collection, what the REST stack resolves: IRestService over the
        /// registered mappers, the REST handler resolvers and query handler, IRestApi[] and every
        /// handler of this assembly. IRepository&lt;RestCommandModel&gt; and
        /// IRepository&lt;SyncStatus&gt; are left to the app.
        /// </summary>
        public static dim::IServiceCollection AddCommonRestServices(this dim::IServiceCollection services)
        {
            // The guard keys on IRestService alone, so if the app registered its own IRestService,
            // none of the registrations below are added.
            if (services.Any(x => x.ServiceType == typeof(IRestService)))
                return services;

            // Each resolution collects every mapper and factory registered at that moment, so
            // mappers added after this call are still picked up; GetService leaves the logger null
            // when no ILogger<RestService> is registered.
            services.AddTransient<IRestService>(p => new RestService(
                p.GetServices<IRestAuthenticatorMapper>(),
                p.GetServices<IRestSerializerMapper>(),
                p.GetServices<IRestDeSerializerMapper>(),
                p.GetServices<IRestQueryStringSerializerMapper>(),
                p.GetServices<IHttpMessageHandlerWrapperFactory>(),
                p.GetService<ILogger<RestService>>()));
            services.AddTransient<RestCommandHandlerResolver>();
            services.AddTransient<RestQueryHandlerResolver>();
            services.AddTransient(typeof(RestQueryHandlerAsync<,>));
            // Exposes all IRestApi registrations as one array, which is empty when none are
            // registered.
            services.AddTransient(p => p.GetServices<IRestApi>().ToArray());

            return services.AddServices(new[] { typeof(RestServiceCollectionExtensions).Assembly });
        }
    }
}
