/*
 * Shiny startup for the app. ConfigureLogging sends Serilog output to App Center and the debug
 * output at Debug level, then adds Serilog to the logging builder. ConfigureServices creates a new
 * Simple Injector container, wires it into the service collection, sets global JSON settings and
 * registers the notification delegate with its channels. CreateServiceProvider then completes the
 * link and hands Shiny the container, so ConfigureServices must run first.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using Shiny;
using Shiny.Notifications;
using SimpleInjector;
using System;
using System.Collections.Generic;

namespace Mobile
{
    public class Startup : ShinyStartup
    {
        private Container _container;

        public override void ConfigureLogging(ILoggingBuilder builder, IPlatform platform)
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.AppCenter()
                .WriteTo.Debug()
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .CreateLogger();
            builder.AddSerilog();
            base.ConfigureLogging(builder, platform);
        }

        public override void ConfigureServices(IServiceCollection services, IPlatform platform)
        {
            // If services are configured again, the previous container is disposed before it is
            // replaced.
            _container?.Dispose();
            _container = new Container();
            
            services.ConfigureSimpleInjector(_container);
            // Sets the global Newtonsoft.Json default: a reference loop skips the looping member
            // instead of throwing.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            // Each channel identifier reaches NotificationDelegate as the event Type, and each
            // action identifier as its Identifier.
            services.UseNotifications<NotificationDelegate>(channels: new[] 
            {                
                new Channel
                {
                    Identifier = "New Loads"
                },
                new Channel
                {
                    Identifier = "Assistant",
                    Actions = new List<ChannelAction>()
                    {
                        new ChannelAction()
                        {
                            Identifier = "assistant",
                            Title = "Assistant",
                            ActionType = ChannelActionType.Destructive
                        }
                    }
                },

                new Channel
                {
                    Identifier = "Arrive",
                    Actions = new List<ChannelAction>()
                    {
                        new ChannelAction()
                        {
                            Identifier = "arrived",
                            Title = "Arrived",
                            ActionType = ChannelActionType.Destructive
                        }
                    }
                },

                new Channel
                {
                    Identifier = "Moving",
                    Actions = new List<ChannelAction>()
                    {
                        new ChannelAction()
                        {
                            Identifier = "moving",
                            Title = "Moving",
                            ActionType = ChannelActionType.Destructive
                        }
                    }
                },

                new Channel
                {
                    Identifier = "Service"
                }
            });
        }

        public override IServiceProvider CreateServiceProvider(IServiceCollection services)
        {
            // Falls back to building the provider directly when the base returns null.
            var result = base.CreateServiceProvider(services) ?? services.BuildServiceProvider();
            // Completes Simple Injector's integration using the built provider, which cross-wiring
            // uses to resolve framework services.
            result.UseSimpleInjector(_container);
            // Returns the container, not the built provider, so Shiny resolves everything through
            // it.
            return _container;
        }
    }
}
