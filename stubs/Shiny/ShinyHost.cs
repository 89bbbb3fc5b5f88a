// Stand-in for Shiny 2.x (Shiny.Core): the host call that runs a startup and gives the app's service provider.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny
{
    public static class ShinyHost
    {
        /// <summary>
        /// Runs the startup's ConfigureLogging (on the logging builder of a new service
        /// collection), ConfigureServices and CreateServiceProvider, in that order. The platform
        /// is registered as IPlatform. Returns the provider the startup created.
        /// </summary>
        public static IServiceProvider Init(IPlatform platform, ShinyStartup startup)
        {
            var services = new ServiceCollection();
            services.AddSingleton(platform);
            services.AddLogging(builder => startup.ConfigureLogging(builder, platform));
            startup.ConfigureServices(services, platform);
            return startup.CreateServiceProvider(services);
        }
    }
}
