using System;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.DependencyInjection;
using Mobile.Droid.Implementations;
using Shiny;
using Shiny.Notifications;
using Xamarin.Forms.Host;
using Xamarin.Forms.Screen;

namespace Mobile.Droid
{
    /// <summary>
    /// The Android head's part: starts Shiny with the app's startup, hands the sign-in browser to
    /// the app, shows the app on the Xamarin.Forms platform and runs it until it is quit.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var app = await StartAsync();
            var screen = new PhoneScreen(global::Common.DependencyResolver.GetService<INotificationManager>());
            await screen.RunAsync(Console.In, Console.Out, lifecycle => Lifecycle(app, lifecycle));
        }

        /// <summary>
        /// Builds the app's container and shows the app, as MainApplication and MainActivity do.
        /// </summary>
        public static Task<App> StartAsync()
        {
            ShinyHost.Init(new HostPlatform(), new DroidStartup());
            FormsHost.Init();
            return FormsHost.Ui.InvokeAsync(() =>
            {
                var app = new App();
                FormsHost.Attach(app);
                return app;
            });
        }

        private static void Lifecycle(App app, string lifecycle)
        {
            FormsHost.Ui.InvokeAsync(() =>
            {
                if (lifecycle == "sleep")
                {
                    app.SendSleep();
                }
                else if (lifecycle == "resume")
                {
                    app.SendResume();
                }
            });
        }

        private class DroidStartup : Startup
        {
            public override void ConfigureServices(IServiceCollection services, IPlatform platform)
            {
                services.AddSingleton<IBrowser, WebAuthenticatorBrowser>();
                base.ConfigureServices(services, platform);
            }
        }
    }
}
