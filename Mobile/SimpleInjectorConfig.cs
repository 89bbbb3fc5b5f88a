/*
 * Builds the Simple Injector container behind the app. ConfigureSimpleInjector sets the container
 * options and links the container to the Microsoft service collection. It also installs a global
 * dependency service whose lookups wait on a shared ready flag, then calls ConfigureContainer and
 * only afterwards sets that flag. ConfigureContainer registers core services and scans a fixed
 * assembly list for handlers, validators, mappers, background tasks and event handlers. It also
 * wires REST-or-offline dispatchers, loads embedded JSON settings that later factories capture,
 * and finally adds diagnostic decorators.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Common;
using Common.Background;
using Common.Commands;
using Common.Configuration;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Models;
using Common.Contracts.Queries;
using Common.Contracts.UI;
using Common.Events;
using Common.Logging;
using Common.Push.RestServices;
using Common.Queries;
using Common.Services;
using Common.Storage;
using Common.Validation;
using Common.ViewModels;
using Common.Xamarin.Forms.Authentication.Handlers.Commands;
using Common.Xamarin.Logging.MicrosoftAppCenter;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mobile.Common.Configuration;
using Mobile.App_Start;
using Mobile.Domain;
using Mobile.Handlers;
using Mobile.Services;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Plugin.NetStandardStorage.Implementations;
using RestSharp.Portable;
using SimpleInjector;
using SimpleInjector.Integration.ServiceCollection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mobile
{
    public static class SimpleInjectorConfig
    {
        public static void ConfigureSimpleInjector(this Microsoft.Extensions.DependencyInjection.IServiceCollection services, Container container)
        {
            // The lambda below captures this flag and the dependency service polls it, so global
            // lookups block until ConfigureContainer has returned and the flag is set to true.
            bool containerReady = false;
            container.Options.DefaultLifestyle = Lifestyle.Transient;
            // A later registration of the same service replaces an earlier one instead of
            // throwing.
            container.Options.AllowOverridingRegistrations = true;
            // Concrete types, such as the handler resolvers the dispatchers request, can be
            // resolved without a registration of their own.
            container.Options.ResolveUnregisteredConcreteTypes = true;
            // Nothing is verified on first resolve, so a broken registration only shows up when
            // that service is requested.
            container.Options.EnableAutoVerification = false;

            services.AddSimpleInjector(container, options =>
            {
                // Framework services from the Microsoft collection can be resolved from the
                // container without cross-wiring each one by hand.
                options.AutoCrossWireFrameworkComponents = true;
            });


            // The factory receives a ready check that reads the captured variable rather than its
            // current value, so it sees the later change to true.
            global::Common.DependencyService.SetService(() => new SimpleInjectorDependencyService(container, () => containerReady));

            // Requests for IServiceProvider made through the Microsoft collection are answered by
            // the container itself.
            services.AddSingleton<IServiceProvider>(container);

            ConfigureContainer(container);
            containerReady = true;
        }

        private static void ConfigureContainer(Container container)
        {
            DependencyResolverQueryDispatcher.Configuration.WrapExceptions = false;
            DependencyResolverCommandDispatcher.Configuration.WrapExceptions = false;

            // This is the assembly list scanned by the batch registrations below; each entry is
            // the assembly that defines the named type.
            var assemblies = new[]
            {
                GetAssembly<App>(),
                GetAssembly<ICommandDispatcher>(),
                GetAssembly<IHasUIExtensions>(),
                GetAssembly<OidcSignInCommandHandler>(),
                GetAssembly<AppCentreLoggerFactoryAdapter>(),
                typeof(SqliteRepository<>).Assembly,
                GetAssembly<NotificationHubRestApi>(),
                GetAssembly<IRestApi>()
            };

            container.RegisterInstance<IServiceProvider>(container);
            
            container.Register<IApplicationRoot, App>();
            container.Register<IAuthenticator, AlbeRaAuthenticator>();
            container.RegisterInstance<IEventAggregator>(EventAggregator.Default);
            container.RegisterInstance<IEventDispatcher>(new EventDispatcher());

            // This is a one-to-one batch registration, so each closed handler interface must map
            // to exactly one implementation in the assemblies. The Collection registrations below
            // accept several implementations per service.
            container.Register(typeof(ICommandHandlerAsync<>), assemblies, Lifestyle.Transient);
            container.Register(typeof(ICommandHandler<>), assemblies, Lifestyle.Transient);
            container.Register(typeof(ICommandHandlerAsync<,>), assemblies, Lifestyle.Transient);
            container.Register(typeof(ICommandHandler<,>), assemblies, Lifestyle.Transient);

            container.Collection.Register(typeof(IValidator<>), assemblies, Lifestyle.Transient);
            container.Collection.Register(typeof(IValidatorAsync<>), assemblies, Lifestyle.Transient);

            container.Register<IValidationDispatcher>(() => new DependencyResolverValidationDispatcher(container), Lifestyle.Transient);
            // The mapper collection is wrapped in Lazy, so the singleton REST service resolves it
            // on first use rather than when the service is built.
            container.Register<IRestService>(() => new RestService(new Lazy<IEnumerable<IRestAuthenticatorMapper>>(() => container.GetServices<IRestAuthenticatorMapper>()), null, null, null, null), Lifestyle.Singleton);
            container.Collection.Register(typeof(IRestAuthenticatorMapper), assemblies, Lifestyle.Transient);

            // As a singleton, this captures the navigation of whichever view is current at first
            // resolution and keeps it from then on.
            container.Register<INavigation>(() => container.GetInstance<IViewAccessor>().View.Navigation, Lifestyle.Singleton);
            container.Collection.Register(typeof(IBackgroundTask), assemblies, Lifestyle.Transient);
            container.Register<AlbeRaRestApi>(Lifestyle.Singleton);
            container.Register<NotificationHubRestApi>(Lifestyle.Singleton);
            // This uses the default transient lifestyle, but both elements are the singletons
            // registered just above, always in this order.
            container.Register<IEnumerable<IRestApi>>(() => new IRestApi[]
            {
                container.GetService<AlbeRaRestApi>(), 
                container.GetService<NotificationHubRestApi>() 
            });
            container.Collection.Register(typeof(IEventHandler<>), assemblies, Lifestyle.Transient);
            container.Collection.Register(typeof(IEventHandlerAsync<>), assemblies, Lifestyle.Transient);
            container.Register(typeof(IQueryHandler<,>), assemblies, Lifestyle.Transient);
            container.Register(typeof(IQueryHandlerAsync<,>), assemblies, Lifestyle.Transient);
            container.Register<IToaster, DialogService>(Lifestyle.Transient);
            container.Register<IDialogService, DialogService>(Lifestyle.Transient);
            container.Register<IViewAccessor, ApplicationViewAccessor>(Lifestyle.Transient);
            container.Register<IVersionInfo, VersionInfo>(Lifestyle.Singleton);
            container.Register<IKeyValueStorage, PreferencesKeyValueStorage>(Lifestyle.Singleton);
            // The predicate is true only when there is internet access and
            // RestApiHelpers.MustHandleQuery agrees; when offline, the helper is never called. The
            // REST resolver's dispatcher is passed first and the offline one second.
            container.RegisterInstance<IQueryDispatcher>(new ConditionalQueryDispatcher(async (o, type) =>
            {
                var result = Connectivity.NetworkAccess == NetworkAccess.Internet;
                if (result)
                {
                    result = await RestApiHelpers.MustHandleQuery(o, type);
                }

                return result;
            }, 
           DependencyResolverQueryDispatcher.UsingResolver(() => container.GetInstance<RestQueryHandlerResolver>(), true),
           DependencyResolverQueryDispatcher.UsingResolver(() => container.GetInstance<OfflineQueryHandlerResolver>(), true)));
            // Commands follow the same pattern, but the choice rests only on
            // RestApiHelpers.MustHandleCommand, with no connectivity check here.
            container.RegisterInstance<ICommandDispatcher>(new ConditionalCommandDispatcher(async (command) => await RestApiHelpers.MustHandleCommand(command),
                DependencyResolverCommandDispatcher.UsingResolver(() => container.GetInstance<RestCommandHandlerResolver>()),
                DependencyResolverCommandDispatcher.UsingResolver(() => container.GetInstance<OfflineCommandHandlerResolver>())));
            // Settings are read once from JSON embedded in the app assembly. The factories below
            // capture this appSettings object, so its ApiBase, Name and Push values are fixed from
            // this point.
            var config = new EmbeddedJsonConfiguration().FromAssembly(new[] { GetAssembly<App>() });
            var appSettings = config.GetAs<AppSettings>();
            container.RegisterInstance<IConfiguration>(config);
            container.RegisterInstance(appSettings);
            // Only the IdentityServer section is bound to this configuration type.
            container.RegisterInstance(config.GetAs<IdentityServerConfiguration>("IdentityServer"));
            // Polls online status with a HEAD request on the status path, using the API base's
            // scheme and port. For example, a base URI with scheme https on port 8443 gives scheme
            // https and port 8443. It is built with the job repository, which the open generic
            // mapping below supplies.
            container.Register<AlbeRaRestApiConfiguration>(() => new AlbeRaRestApiConfiguration(container.GetService<IRepository<Contracts.Models.Mobile.JobModel>>())
            {
                Authenticator = container.GetInstance<IAuthenticator>(), 
                BaseUri = appSettings.ApiBase, 
                Name = appSettings.Name,
                IsOnline =
                {
                    IsOnlinePollingIntervalOperationPart = new RestOperationPart("status", "HEAD"),
                    IsOnlinePollingIntervalScheme = appSettings.ApiBase.Scheme,
                    IsOnlinePollingIntervalPort = appSettings.ApiBase.Port
                }
            }, 
            Lifestyle.Singleton);
            container.Register<NotificationHubRestApiConfiguration>(() => new NotificationHubRestApiConfiguration()
            {
                BaseUri = appSettings.Push.BaseUri
            },
            Lifestyle.Singleton);
            // Uses the hybrid flow, redirect response mode and a default discovery policy;
            // authority, client id and the remaining options are not set here.
            container.Register<OidcClientOptions>(() => new OidcClientOptions()
            {                
                Policy = new Policy()
                {
                    Discovery = new DiscoveryPolicy()
                },
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                Flow = OidcClientOptions.AuthenticationFlow.Hybrid
            }, 
                Lifestyle.Singleton);
            // Open generic mapping: each closed IRepository<T> gets its own singleton
            // SqliteRepository<T>.
            container.Register(typeof(IRepository<>), typeof(SqliteRepository<>), Lifestyle.Singleton);
            container.RegisterInstance<IFileSystem>(new Plugin.NetStandardStorage.Implementations.FileSystem());
            // The logging adapter is set globally, not through the container.
            LogManager.Adapter = new AppCentreLoggerFactoryAdapter();
            // The decorators time each dispatch while a debugger is attached.
            container.RegisterDecorator<ICommandDispatcher, DiagnosticCommandDispatcherDecorator>(Lifestyle.Singleton);
            // Decorators wrap the instances registered above, so these wrap the conditional
            // dispatchers and the plain event dispatcher.
            container.RegisterDecorator<IQueryDispatcher, DiagnosticQueryDispatcherDecorator>(Lifestyle.Singleton);
            container.RegisterDecorator<IEventDispatcher, DiagnosticEventDispatcherDecorator>(Lifestyle.Singleton);
        }

 
        /// <summary>
        /// Returns the assembly that defines T.
        /// </summary>
        private static Assembly GetAssembly<T>()
        {
            return typeof(T).GetTypeInfo().Assembly;
        }
    }
}
