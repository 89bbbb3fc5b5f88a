/*
 * Drives pages and their view models inside the running app. It shares a load with recipient
 * validation and computes a completed job's summary from its steps. It checks that an already-sent
 * sync command cannot be deleted, then signs out and back in. Each UI test shows a page through
 * the fixture, waits until the view model has loaded, and acts on the UI thread. Each one ends by
 * going home, so the next test starts from the main page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Behaviors;
using Common.Commands;
using Common.Contracts.Commands;
using Contracts.Enumerations;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using Mobile.ViewModels;
using Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class LoadAndAccountTests
    {
        private readonly AppFixture _app;

        public LoadAndAccountTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
        }


        [Fact]
        public async Task Sharing_the_load_checks_the_address_and_posts_the_load()
        {
            // One completed container capture step gives the share its container number and
            // current status.
            var job = await _app.AddJobAsync("JOB-T31", JobStatus.Accepted, new DateTime(2027, 5, 1, 8, 0, 0),
                new ContainerCaptureJobStepDetailModel { Title = "Container capture", Type = JobStepType.ContainerCapture, Completed = true, ContainerNumber = "CSQU3054383", SealNumber = "SL-5", Tare = 3000 });
            var page = new ShareCurrentLoadPage(job);
            var viewModel = await _app.ShowAsync<ShareCurrentLoadViewModel>(page, x => x.Driver != null);
            // Finds the ValidationBehavior on the first Entry inside the page's scroll view
            // layout. Its Message is where the email error appears.
            var recipient = ((StackLayout)((ScrollView)page.Content).Content).Children.OfType<Entry>().First().Behaviors.OfType<ValidationBehavior>().Single();

            await AppFixture.OnUi(() =>
            {
                // An invalid recipient must be caught by the behavior before anything is posted.
                viewModel.Recipient = "not an address";
                viewModel.SendCommand.Execute(null);
            });
            Assert.True(await AppFixture.WaitFor(() => recipient.Message == "Please enter a valid Email Address"));

            await AppFixture.OnUi(() =>
            {
                viewModel.Recipient = "ops@example.com";
                viewModel.SendCommand.Execute(null);
            });
            // The fixture's booking reference for this job is how the posted load is matched to
            // it.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/Job/ShareLoadInfo/").Result.Any(x => (string)x["BookingRef"] == "BK-JOB-T31"), 40));
            var sent = (await AppFixture.ReceivedAsync("/api/Job/ShareLoadInfo/")).Last();
            Assert.Equal("CSQU3054383", (string)sent["ContainerNumber"]);
            Assert.Equal("Thabo Mokoena", (string)sent["Driver"]);
            // CurrentStatus is the title of the completed step, here the container capture.
            Assert.Equal("Container capture", (string)sent["CurrentStatus"]);
            await _app.HomeAsync();
        }

        [Fact]
        public async Task The_completed_job_detail_is_computed_from_its_steps()
        {
            var job = new JobModel { Id = "JOB-T32", Status = JobStatus.Completed, LoadNumber = "T32" };
            // Packing begins at 09:30 and the seal locks at 11:45, so TotalTime is the 2 hours 15
            // minutes between those two steps. The terminal arrival is stored as UTC and shown in
            // local time.
            job.SetJobSteps(
                new ContainerCaptureJobStepDetailModel { Type = JobStepType.ContainerCapture, Completed = true, ContainerNumber = "CSQU3054383", SealNumber = "SL-7", Tare = 3750, TemperatureRecordingDevice = "TR-9", ResolvedType = typeof(ContainerCaptureJobStepDetailModel) },
                new JobStepDetailModel { Type = JobStepType.BeginPackingContainer, Completed = true, CompletedDate = new DateTime(2026, 12, 16, 9, 30, 0), ResolvedType = typeof(JobStepDetailModel) },
                new WeightCaptureJobStepDetailModel { Type = JobStepType.WeightCapture, Name = "Farm A", Completed = true, Tare = 3750, WeightExcludingContainer = 10000, ResolvedType = typeof(WeightCaptureJobStepDetailModel) },
                new WeightCaptureJobStepDetailModel { Type = JobStepType.WeightCapture, Name = "Farm B", Completed = true, Tare = 3750, WeightExcludingContainer = 18250, ResolvedType = typeof(WeightCaptureJobStepDetailModel) },
                new JobStepDetailModel { Type = JobStepType.ContainerSealLocked, Completed = true, CompletedDate = new DateTime(2026, 12, 16, 11, 45, 0), ResolvedType = typeof(JobStepDetailModel) },
                new JobStepDetailModel { Type = JobStepType.ArrivedAtTerminal, Completed = true, CompletedDate = new DateTime(2026, 12, 16, 13, 10, 0, DateTimeKind.Utc), ResolvedType = typeof(JobStepDetailModel) });

            // Waits for TotalTime to be set before reading the other values.
            var viewModel = await _app.ShowAsync<CompletedJobDetailViewModel>(new CompletedJobDetailPage(job), x => x.TotalTime != null);

            Assert.Equal("CSQU3054383", viewModel.ContainerNumber);
            Assert.Equal("SL-7", viewModel.SealNumber);
            Assert.Equal("2 hrs 15 minutes", viewModel.TotalTime);
            Assert.Equal(new DateTime(2026, 12, 16, 13, 10, 0, DateTimeKind.Utc).ToLocalTime(), viewModel.ArrivedAtTerminal);
            // Each depot weight adds its tare: 10000 + 3750 = 13750 and 18250 + 3750 = 22000.
            // TotalWeight equals the second depot's 22000, not the sum of both depots.
            Assert.Equal(22000, viewModel.TotalWeight);
            Assert.Equal(("Farm A", 13750m), (viewModel.PackDepot1Label, viewModel.PackDepot1Weight));
            Assert.Equal(("Farm B", 22000m), (viewModel.PackDepot2Label, viewModel.PackDepot2Weight));
            await _app.HomeAsync();
        }

        [Fact]
        public async Task A_sent_command_cannot_be_deleted_from_the_sync_page()
        {
            await _app.AddJobAsync("JOB-T33", JobStatus.New, new DateTime(2027, 5, 3, 8, 0, 0));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T33")));
            // Rejecting a new job queues a command that the sync then sends. A set DispatchedOn
            // marks it as sent.
            await AppFixture.OnUi(() => _app.Main.RejectJobCommand.Execute(_app.Main.NewJobs.Single(x => x.Id == "JOB-T33")));
            var commands = _app.Resolve<IRepository<RestCommandModel>>();
            // The command is matched by the job id found in its serialized instance.
            Assert.True(await AppFixture.WaitFor(() => commands.GetList(null).Any(x => x.DispatchedOn != null && Newtonsoft.Json.JsonConvert.SerializeObject(x.CommandInstance).Contains("JOB-T33"))));
            var sent = commands.GetList(null).First(x => x.DispatchedOn != null && Newtonsoft.Json.JsonConvert.SerializeObject(x.CommandInstance).Contains("JOB-T33"));

            // Waits until the sync page lists the sent command before trying to delete it.
            var viewModel = await _app.ShowAsync<SyncCommandsViewModel>(new SyncCommandsPage(), x => x.Commands.Any(c => c.Identifier == sent.Identifier));
            // A dispatched command must be refused and an unknown id reported as not found. The
            // sent command must remain stored.
            var refused = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new RestCommandDeleteCommand { Id = sent.Identifier });
            var unknown = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new RestCommandDeleteCommand { Id = Guid.NewGuid() });

            Assert.Contains(refused.Validation, x => x.Message == "Command is already dispatched");
            Assert.Contains(unknown.Validation, x => x.Message == "Command not found");
            Assert.Contains(commands.GetList(null), x => x.Identifier == sent.Identifier);
            await _app.HomeAsync();
        }

        [Fact]
        public async Task Signing_out_removes_the_account_and_the_local_data_until_the_next_sign_in()
        {
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any() == true));
            var viewModel = await _app.ShowAsync<ProfileViewModel>(new ProfilePage(), x => x.FullName != null);
            Assert.Equal("Thabo Mokoena", viewModel.FullName);
            // Version must be a fixed label followed by four dot-separated numbers.
            Assert.Matches(@"^AlbeRa Version: \d+\.\d+\.\d+\.\d+$", viewModel.Version);

            var commands = _app.Resolve<IRepository<RestCommandModel>>();
            // Every queued command must be sent before signing out, because sign-out removes the
            // local data.
            Assert.True(await AppFixture.WaitFor(() => commands.GetList(null).All(x => x.DispatchedOn != null)), "commands still wait in the queue");
            await AppFixture.OnUi(() => viewModel.LogOutCommand.Execute(null));
            // SignedIn being false and no stored jobs together show that the account and local
            // data were removed.
            Assert.True(await AppFixture.WaitFor(() => !viewModel.SignedIn && !_app.Resolve<IRepository<JobModel>>().GetList(null).Any()));
            await _app.HomeAsync();
            // While signed out, the main page shows no new jobs.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any() != true));

            // Signing in again must bring the jobs back, leaving the app signed in for later
            // tests.
            await AppFixture.OnUi(() => viewModel.LoginCommand.Execute(null));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any() == true));
        }
    }
}
