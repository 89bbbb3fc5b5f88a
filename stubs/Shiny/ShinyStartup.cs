// Stand-in for Shiny 2.x (Shiny.Core): the startup class an app derives from, and the platform it is given.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Shiny
{
    /// <summary>
    /// The device the app runs on, as handed to a startup.
    /// </summary>
    public interface IPlatform
    {
    }

    /// <summary>
    /// The platform used when the app is hosted off the phone.
    /// </summary>
    public class HostPlatform : IPlatform
    {
    }

    /// <summary>
    /// An app's startup: ShinyHost.Init runs ConfigureLogging, ConfigureServices and
    /// CreateServiceProvider in that order.
    /// </summary>
    public abstract class ShinyStartup
    {
        public virtual void ConfigureLogging(ILoggingBuilder builder, IPlatform platform)
        {
        }

        public abstract void ConfigureServices(IServiceCollection services, IPlatform platform);

        public virtual IServiceProvider CreateServiceProvider(IServiceCollection services)
        {
            return services.BuildServiceProvider();
        }
    }
}
