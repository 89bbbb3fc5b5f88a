using System;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Events;
using Common.Queries;
using Common.Services;
using Common.Validation;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Xamarin
{
    /// <summary>
    /// Forms state is process-wide: every test that shows pages runs in this one collection.
    /// </summary>
    [CollectionDefinition("forms")]
    public class FormsCollection : ICollectionFixture<FormsFixture>
    {
    }

    public class FormsFixture
    {
        public FormsFixture()
        {
            FormsHost.Init();
        }

        /// <summary>
        /// Registers the dispatchers the framework resolves, plus what the test adds, and shows an
        /// application whose navigation starts at the given page.
        /// </summary>
        public static Task<Application> StartAsync(Page root, Action<IServiceCollection> register = null)
        {
            var services = new ServiceCollection();
            services.AddSingleton<IEventAggregator>(EventAggregator.Default);
            services.AddSingleton<IEventDispatcher>(p => new EventDispatcher(p));
            services.AddSingleton<IValidationDispatcher>(p => new DependencyResolverValidationDispatcher(p));
            services.AddSingleton<ICommandDispatcher>(p => new DependencyResolverCommandDispatcher(p));
            services.AddSingleton<IQueryDispatcher>(p => new DependencyResolverQueryDispatcher(p));
            register?.Invoke(services);
            DependencyResolver.SetResolver(services.BuildServiceProvider());

            return FormsHost.Ui.InvokeAsync(() =>
            {
                var app = new Application { MainPage = new NavigationPage(root) };
                FormsHost.Attach(app);
                return app;
            });
        }
    }
}
