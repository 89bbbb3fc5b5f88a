using Common.Contracts.Connectivity;
using Common.Services;
using Microsoft.Extensions.DependencyInjection;
using dim = Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Net.Http;

namespace Common
{
    public static partial class ServiceCollectionExtensions
    {
        static bool _addedCommonServices = false;

        /// <summary>
        /// Registers the shared services, then scans the given assemblies for every class
        /// assignable to IRestApi and registers it under each interface it implements, with scoped
        /// lifetime.
        /// </summary>
        public static dim::IServiceCollection AddRestApis(this dim::IServiceCollection services, params Assembly[] assemblies)
        {
            // AddCommonRestServices is not shown here, so its effect is not described.
            AddCommonRestServices(services);

            services.Scan(x => x.FromAssemblies(assemblies)
                                .AddClasses(classes => classes.AssignableTo(typeof(IRestApi)))
                                .AsImplementedInterfaces()
                                .WithScopedLifetime());

            return services;
        }
    }
}
