using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Contracts.Sync;
using Contracts.Enumerations;
using Contracts.Models.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Mobile;
using Mobile.ViewModels;
using Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Host;
using Xamarin.Forms.Internals;
using DependencyResolver = Common.DependencyResolver;
using Xunit;

namespace Tests.Mobile
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// The backend stand-in on loopback and the app started as the Android head's Program starts
    /// it, on a fresh data folder; shared by the app's tests, which run one at a time.
    /// </summary>
    public class AppFixture : IAsyncLifetime, IDialogAnswerer
    {
        private IServiceProvider _resolver;

        public WebApplication Backend { get; private set; }

        public App App { get; private set; }

        /// <summary>
        /// How the user answers alerts; accept unless a test says otherwise.
        /// </summary>
        public Func<AlertArguments, bool> OnAlert { get; set; } = alert => true;

        public Func<PromptArguments, string> OnPrompt { get; set; } = prompt => null;

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("MOBILE_APP_DATA", Directory.CreateTempSubdirectory("mobile-test").FullName);
            Backend = global::Backend.Program.Build(new[] { "--urls", "http://127.0.0.1:5080" });
            await Backend.StartAsync();

            FormsHost.Init();
            FormsHost.Answerer = this;
            System.Net.Http.HttpClient.DefaultProxy = global::Xamarin.Essentials.Stub.DeviceState.Network;
            App = await global::Mobile.Droid.Program.StartAsync();
            _resolver = DependencyResolver.Current;
        }

        public Task DisposeAsync() => Backend.StopAsync();

        /// <summary>
        /// Other tests replace the process-wide resolver and application; this puts the app's back.
        /// </summary>
        public void Activate()
        {
            DependencyResolver.SetResolver(_resolver);
            Application.Current = App;
        }

        public MainViewModel Main => (MainViewModel)((NavigationPage)App.MainPage).RootPage.BindingContext;

        /// <summary>
        /// Waits until the condition holds, for at most the given seconds.
        /// </summary>
        public static async Task<bool> WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            return condition();
        }

        public T Resolve<T>() where T : class => DependencyResolver.GetService<T>();

        /// <summary>
        /// Puts a job with the given steps on the backend and syncs it into the app.
        /// </summary>
        public async Task<JobModel> AddJobAsync(string id, JobStatus status, DateTime packDate, params JobStepDetailModel[] steps)
        {
            var job = new JobModel { Id = id, Identifier = Guid.NewGuid(), Status = status, PackDate = packDate, BookingRef = "BK-" + id, LoadNumber = id, PackingDepot = "Farm T", DropOffLocation = "Terminal T", DriverNumber = "D001" };
            for (var i = 0; i < steps.Length; i++)
            {
                steps[i].Id = $"{id}-{i}";
                steps[i].Identifier = Guid.NewGuid();
                steps[i].Order = i;
                steps[i].ResolvedType = steps[i].GetType();
            }

            job.SetJobSteps(steps);
            await PublishAsync(job);
            var jobs = Resolve<IRepository<JobModel>>();
            Assert.True(await WaitFor(() => jobs.GetList(null).Any(x => x.Id == id)), $"{id} never reached the app");
            return jobs.GetList(null).Single(x => x.Id == id);
        }

        /// <summary>
        /// Adds or changes the job on the backend and has the app sync.
        /// </summary>
        public async Task PublishAsync(JobModel job)
        {
            using (var client = new HttpClient())
            {
                (await client.PostAsync("http://127.0.0.1:5080/_stub/jobs", new StringContent(JsonConvert.SerializeObject(job)))).EnsureSuccessStatusCode();
            }

            await Resolve<ICommandDispatcher>().DispatchAsync(new SyncCommand { Automatic = false });
        }

        /// <summary>
        /// What the backend received on a route, as JSON bodies.
        /// </summary>
        public static async Task<JArray> ReceivedAsync(string route)
        {
            using (var client = new HttpClient())
            {
                var all = JArray.Parse(await client.GetStringAsync("http://127.0.0.1:5080/_stub/received"));
                return new JArray(all.Where(x => (string)x["Route"] == route).Select(x => x["Body"]));
            }
        }

        /// <summary>
        /// Shows the page as the app navigates to it and waits until its view model has bound.
        /// </summary>
        public async Task<T> ShowAsync<T>(Page page, Func<T, bool> ready)
        {
            await OnUi(() => App.MainPage.Navigation.PushAsync(page));
            var viewModel = (T)page.BindingContext;
            Assert.True(await WaitFor(() => ready(viewModel)));
            return viewModel;
        }

        public Task HomeAsync() => OnUi(() => App.MainPage.Navigation.PopToRootAsync());

        /// <summary>
        /// Runs the action on the UI thread, as a tap would.
        /// </summary>
        public static Task OnUi(Action action) => FormsHost.Ui.InvokeAsync(action);

        Task<bool> IDialogAnswerer.AlertAsync(Page page, AlertArguments alert) => Task.FromResult(OnAlert(alert));

        Task<string> IDialogAnswerer.ActionSheetAsync(Page page, ActionSheetArguments sheet) => Task.FromResult(sheet.Buttons.FirstOrDefault());

        Task<string> IDialogAnswerer.PromptAsync(Page page, PromptArguments prompt) => Task.FromResult(OnPrompt(prompt));
    }
}
