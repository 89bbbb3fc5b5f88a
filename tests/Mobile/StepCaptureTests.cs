/*
 * Exercises the step capture screens. Each test adds an accepted job with steps through
 * AppFixture, opens a CommentPage or StepChecklistPage with ShowAsync (which waits until a
 * view-model condition holds), fills in fields on the UI thread and saves. Results are judged by
 * the requests the backend received at /api/JobStepDetail/ plus a step id, by the validation
 * messages MessageFor reads off the page's ValidationBehavior instances, and by the navigation
 * stack. DeviceState supplies the device location and whether location services are on, and tests
 * that turn location off restore it in finally. Each test ends with HomeAsync or a pop to the root
 * page, so the next one starts from the main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Behaviors;
using Contracts.Enumerations;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using Mobile.ViewModels;
using Mobile.Views;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xamarin.Forms;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class StepCaptureTests
    {
        private readonly AppFixture _app;

        public StepCaptureTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
            // Places the device at the same coordinates as the container capture step's
            // GpsCoordinates for every test; these are what a saved step reports as
            // DeviceGpsLocation.
            DeviceState.Location = new Location(-33.90, 18.60);
        }

        /// <summary>
        /// Builds a three-step job: container capture, travel to the farm, and weight capture. As
        /// the tests use them, the first step's id ends in -0 and the weight step's in -2.
        /// </summary>
        private Task<JobModel> AddCaptureJobAsync(string id) => _app.AddJobAsync(id, JobStatus.Accepted, new DateTime(2027, 4, 1, 8, 0, 0),
            new ContainerCaptureJobStepDetailModel { Title = "Container capture", Type = JobStepType.ContainerCapture, Name = "Depot T", GpsCoordinates = "-33.90,18.60" },
            new LocationBasedJobStepDetail { Title = "En route to Farm T", Type = JobStepType.EnRouteToPackDepot, Name = "Farm T", GpsCoordinates = "-33.70,18.90" },
            new WeightCaptureJobStepDetailModel { Title = "Weight capture", Type = JobStepType.WeightCapture, Name = "Farm T" });


        /// <summary>
        /// Walks the logical tree depth first, yielding the element itself and then every
        /// descendant, so behaviors on nested views can be found.
        /// </summary>
        private static IEnumerable<Element> Elements(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));

        /// <summary>
        /// Read on the UI thread, which changes the page.
        /// </summary>
        private static string MessageFor(Page page, string field) => global::Xamarin.Forms.Host.FormsHost.Ui.InvokeAsync(() =>
            Elements(page).OfType<View>().SelectMany(x => x.Behaviors).OfType<ValidationBehavior>().Single(x => x.ValidationFieldName == field).Message).GetAwaiter().GetResult();

        [Fact]
        public async Task A_valid_container_capture_completes_the_step_and_posts_it()
        {
            var job = await AddCaptureJobAsync("JOB-T21");
            var page = new CommentPage(job, "JOB-T21-0");
            // ShowAsync waits until the container fields exist before the test writes to them.
            var viewModel = await _app.ShowAsync<CommentViewModel>(page, x => x.HasContainerNumber);

            await AppFixture.OnUi(() =>
            {
                var step = (ContainerCaptureJobStepDetailModel)viewModel.Step;
                // The number and its confirmation are set to the same value; the next test changes
                // one digit of it to get the check-digit message.
                step.ContainerNumber = step.ConfirmContainerNumber = "CSQU3054383";
                step.TemperatureRecordingDevice = "TR-1";
                // 3800 is below the tare entry's maximum of 5000, and the test expects it to be
                // copied onto the weight step.
                step.Tare = 3800;
                viewModel.SealNumber = viewModel.ConfirmSealNumber = "SL-9";
                viewModel.SaveCommentCommand.Execute(null);
            });

            // The step may be posted more than once, so the test waits for a post marked Completed
            // and then inspects the last one.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T21-0").Result.Any(x => (bool)x["Completed"]), 40));
            var sent = (await AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T21-0")).Last();
            Assert.Equal("SL-9", (string)sent["SealNumber"]);
            // The location is sent in short decimal form: the constructor's -33.90, 18.60 is
            // posted as "-33.9,18.6".
            Assert.Equal("-33.9,18.6", (string)sent["DeviceGpsLocation"]);
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T21-2").Result.Any(x => (decimal)x["Tare"] == 3800)), "the tare did not reach the weight step");
            await _app.HomeAsync();
        }

        [Fact]
        public async Task Mistakes_show_beside_their_fields_and_save_nothing()
        {
            var job = await AddCaptureJobAsync("JOB-T22");
            var page = new CommentPage(job, "JOB-T22-0");
            var viewModel = await _app.ShowAsync<CommentViewModel>(page, x => x.HasContainerNumber);

            await AppFixture.OnUi(() =>
            {
                var step = (ContainerCaptureJobStepDetailModel)viewModel.Step;
                // The container number and its confirmation differ, the seal numbers differ, and
                // no temperature device is entered, so several field messages are expected.
                step.ContainerNumber = "CSQU3054384";
                step.ConfirmContainerNumber = "CSQU3054383";
                viewModel.SealNumber = "SL-1";
                viewModel.ConfirmSealNumber = "SL-2";
                viewModel.SaveCommentCommand.Execute(null);
            });

            // Waits for one message to appear, then reads the others directly.
            Assert.True(await AppFixture.WaitFor(() => MessageFor(page, "ContainerNumber") != null, 20));
            Assert.Equal("The check digit should be 3", MessageFor(page, "ContainerNumber"));
            Assert.Equal("Container numbers must match", MessageFor(page, "ConfirmContainerNumber"));
            Assert.Equal("Temperature Recording Device is required", MessageFor(page, "TemperatureRecordingDevice"));
            Assert.False(viewModel.Step.Completed);
            // An empty list shows the invalid form never reached the backend.
            Assert.Empty(await AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T22-0"));
            await _app.HomeAsync();
        }

        [Fact]
        public async Task An_empty_number_a_tare_over_5000_a_long_comment_and_location_off_are_refused()
        {
            var job = await AddCaptureJobAsync("JOB-T24");
            var capture = new CommentPage(job, "JOB-T24-0");
            var captureModel = await _app.ShowAsync<CommentViewModel>(capture, x => x.HasContainerNumber);
            // Finds the tare field as the only Entry whose MaximumValueEntryBehavior has a Maximum
            // of 5000.
            var tare = Elements(capture).OfType<Entry>().Single(x => x.Behaviors.OfType<global::Mobile.Behaviors.MaximumValueEntryBehavior>().Any(b => b.Maximum == 5000));
            await AppFixture.OnUi(() =>
            {
                tare.Text = "600";
                // Setting 6000 after 600 checks that the behavior refuses a value above 5000 and
                // keeps the previous text, so Text stays "600".
                tare.Text = "6000";
                // Saved with no container number, to get the required-field message.
                captureModel.SaveCommentCommand.Execute(null);
            });
            Assert.Equal("600", tare.Text);
            Assert.True(await AppFixture.WaitFor(() => MessageFor(capture, "ContainerNumber") == "Container Number is required", 20));
            await _app.HomeAsync();

            DeviceState.LocationOn = false;
            try
            {
                var comment = new CommentPage(job, "JOB-T24-1");
                var commentModel = await _app.ShowAsync<CommentViewModel>(comment, x => x.HasComment);
                await AppFixture.OnUi(() =>
                {
                    // 250 characters is enough to trigger the "too long" message on the comment.
                    commentModel.Step.Comment = new string('x', 250);
                    commentModel.SaveCommentCommand.Execute(null);
                });
                // Waits up to 40 for the location message, then reads the comment message from the
                // same page.
                Assert.True(await AppFixture.WaitFor(() => MessageFor(comment, "DeviceGpsLocation") != null, 40));
                Assert.Equal("Please turn on location services", MessageFor(comment, "DeviceGpsLocation"));
                Assert.Equal("Comment is too long", MessageFor(comment, "Comment"));
            }
            finally
            {
                DeviceState.LocationOn = true;
            }

            // Neither refused save may have reached the backend.
            Assert.Empty(await AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T24-0"));
            Assert.Empty(await AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T24-1"));
            await _app.HomeAsync();
        }

        [Fact]
        public async Task A_stored_comment_keeps_its_automated_part_once_through_a_quick_save_and_a_second_save()
        {
            // The first step is stored with a comment already in the app's composite form; the
            // quick save must leave that string unchanged.
            var job = await _app.AddJobAsync("JOB-T26", JobStatus.Accepted, new DateTime(2027, 4, 2, 8, 0, 0),
                new ContainerCaptureJobStepDetailModel { Title = "Container capture", Type = JobStepType.ContainerCapture, Name = "Depot T", Comment = "(N)||*(no activity yet)" },
                new LocationBasedJobStepDetail { Title = "En route to Farm T", Type = JobStepType.EnRouteToPackDepot, Name = "Farm T" });
            var capture = await _app.ShowAsync<CommentViewModel>(new CommentPage(job, "JOB-T26-0"), x => x.HasContainerNumber);
            // The quick save needs no user input; its effect is read from the repository rather
            // than from the backend.
            await AppFixture.OnUi(() => capture.QuickSaveCommand.Execute(null));
            var jobs = _app.Resolve<IRepository<JobModel>>();
            Assert.True(await AppFixture.WaitFor(() => jobs.GetList(null).Single(x => x.Id == "JOB-T26").GetJobSteps().First().Comment == "(N)||*(no activity yet)", 10), "the quick save lost the automated part");
            await _app.HomeAsync();

            DeviceState.LocationOn = false;
            try
            {
                var page = new CommentPage(job, "JOB-T26-1");
                var viewModel = await _app.ShowAsync<CommentViewModel>(page, x => x.HasComment);
                // The editor's first TextChanged quick-saves while the location is still sought.
                await AppFixture.OnUi(() => viewModel.QuickSaveCommand.Execute(null));
                // Lets the quick save finish while location is still off, before the real save is
                // attempted.
                await Task.Delay(1500);
                await AppFixture.OnUi(() =>
                {
                    viewModel.Step.Comment = "hi";
                    viewModel.SaveCommentCommand.Execute(null);
                });
                // The first full save is refused for the missing location; it is repeated once
                // location is back on.
                Assert.True(await AppFixture.WaitFor(() => MessageFor(page, "DeviceGpsLocation") != null, 40));
                DeviceState.LocationOn = true;
                await AppFixture.OnUi(() => viewModel.SaveCommentCommand.Execute(null));
            }
            finally
            {
                DeviceState.LocationOn = true;
            }

            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T26-1").Result.Any(), 40));
            // The posted comment must be exactly "(M)|hi|*", with the automated part present once
            // after a quick save and two saves.
            Assert.Equal("(M)|hi|*", (string)(await AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T26-1")).Last()["Comment"]);
            await _app.HomeAsync();
        }

        [Fact]
        public async Task A_completion_that_fails_to_save_is_not_taken_as_saved()
        {
            // The only step is already completed, so the checklist offers completing the job.
            var job = await _app.AddJobAsync("JOB-T27", JobStatus.Accepted, new DateTime(2027, 4, 3, 8, 0, 0),
                new LocationBasedJobStepDetail { Title = "En route", Type = JobStepType.EnRouteToEmptyDepot, Name = "Depot T", Completed = true });
            var page = new StepChecklistPage(job);
            var viewModel = await _app.ShowAsync<StepChecklistViewModel>(page, x => x.AllStepsCompleted);
            var navigation = _app.App.MainPage.Navigation;

            // Another writer holds the phone's job store while the job is completed, so its save fails.
            using (var writer = new SQLite.SQLiteConnection(System.IO.Path.Combine(FileSystem.AppDataDirectory, "JobModel.sqlite")))
            {
                // BEGIN EXCLUSIVE on a second SQLite connection to the same file locks the job
                // store, so the app's write during completion fails.
                writer.Execute("BEGIN EXCLUSIVE");
                await AppFixture.OnUi(() => viewModel.CompleteJobCommand.Execute(null));
                // Gives a wrong success time to navigate away; nothing is asserted here because
                // leaving the page would itself be the failure.
                await AppFixture.WaitFor(() => navigation.NavigationStack.Last() != page, 5);
                // Rolling back releases the lock before the checks, so later tests can write to
                // the store again.
                writer.Execute("ROLLBACK");
            }

            // Still being on the checklist, with the job still Accepted, means the failed save was
            // not treated as done.
            Assert.True(navigation.NavigationStack.Last() == page, "the failed completion was taken as saved");
            Assert.Equal(JobStatus.Accepted, viewModel.Job.Status);
            await _app.HomeAsync();
        }

        [Fact]
        public async Task The_checklist_opens_a_step_only_after_the_one_before_it()
        {
            var job = await AddCaptureJobAsync("JOB-T23");
            var viewModel = await _app.ShowAsync<StepChecklistViewModel>(new StepChecklistPage(job), x => x.Steps.Count == 3);
            var navigation = _app.App.MainPage.Navigation;

            // Steps[1] comes after a step that is not completed, so no page may open.
            await AppFixture.OnUi(() => viewModel.NavigateToCommentPageCommand.Execute(viewModel.Steps[1]));
            // A fixed delay, because the test checks that no navigation happened.
            await Task.Delay(500);
            Assert.IsType<StepChecklistPage>(navigation.NavigationStack.Last());

            // Steps[0] has no step before it, so its CommentPage must open.
            await AppFixture.OnUi(() => viewModel.NavigateToCommentPageCommand.Execute(viewModel.Steps[0]));
            Assert.True(await AppFixture.WaitFor(() => navigation.NavigationStack.Last() is CommentPage));
            // Returns to the root page so the next test starts from there.
            await AppFixture.OnUi(() => navigation.PopToRootAsync());
        }

        [Fact]
        public async Task A_newer_copy_of_the_open_job_from_a_sync_replaces_the_one_the_checklist_shows()
        {
            var job = await AddCaptureJobAsync("JOB-T25");
            var viewModel = await _app.ShowAsync<StepChecklistViewModel>(new StepChecklistPage(job), x => x.Steps.Count == 3);

            // Takes the stored copy rather than the instance on screen, so the published job is a
            // different object and the swap can be detected.
            var newer = _app.Resolve<IRepository<JobModel>>().GetList(null).Single(x => x.Id == "JOB-T25");
            var steps = newer.GetJobSteps().ToArray();
            steps[0].Completed = true;
            // SetJobSteps writes the changed array back onto the model before it is published.
            newer.SetJobSteps(steps);
            await _app.PublishAsync(newer);

            // Reference inequality shows the checklist took the new object, and the completed
            // first step shows it reloaded its steps.
            Assert.True(await AppFixture.WaitFor(() => viewModel.Job != job && viewModel.Steps[0].Completed), "the checklist kept the stale job");
            await _app.HomeAsync();
        }
    }
}
