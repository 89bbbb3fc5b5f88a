/*
 * Exercises background work on the shared app fixture. It covers step reminders and tapping them,
 * telemetry posts and their period, and the assistant's choice of source and destination step. It
 * also covers acting on a reminder without a location, single-run command sync, saving an uncached
 * job, and the recurring task runner. Location and network come from DeviceState. Results are
 * checked by polling the notification tray, the navigation stack, or what the server received.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Background;
using Common.Collections;
using Common.Commands;
using Common.Events;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Mobile.Handlers.Sync;
using Contracts.Commands;
using Mobile.Handlers.Assistant;
using Shiny.Locations;
using Contracts.Enumerations;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using Mobile.Handlers.Assistant.StepAutomation;
using Mobile.Handlers.Assistant.TelemetaryTracking;
using Mobile.Views;
using Shiny.Notifications;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class BackgroundTests
    {
        private readonly AppFixture _app;

        public BackgroundTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
        }

        /// <summary>
        /// Picks the one resolved background task of type T. Single throws if none or several
        /// match.
        /// </summary>
        private T Task<T>() => _app.Resolve<System.Collections.Generic.IEnumerable<IBackgroundTask>>().OfType<T>().Single();

        [Fact]
        public async Task Arriving_inside_a_steps_radius_brings_a_reminder_that_opens_the_capture_page()
        {
            // The second step follows the first, and DeviceState.Location is set 0.001 degrees
            // from the first step's coordinates, inside its radius.
            await _app.AddJobAsync("JOB-T41", JobStatus.InProgress, new DateTime(2027, 6, 1, 8, 0, 0),
                new LocationBasedJobStepDetail { Title = "Arrived at Farm T", Type = JobStepType.ArrivedAtPackDepot, Name = "Farm T", GpsCoordinates = "-33.70,18.90", GpsRadius = "1" },
                new WeightCaptureJobStepDetailModel { Title = "Weight capture", Type = JobStepType.WeightCapture, Name = "Farm T" });
            DeviceState.Location = new Location(-33.701, 18.901);
            var tray = _app.Resolve<INotificationManager>();

            await Task<StepAutomationAssistantTask>().ExecuteAsync(new BackgroundTaskExecutionContext());

            Assert.True(await AppFixture.WaitFor(() => tray.Tray.Any(x => x.Id == 1200)));
            // The message repeats the step's title and then its name, which is why Farm T appears
            // twice.
            Assert.Equal("Have you Arrived at Farm T at Farm T ?", tray.Tray.Single(x => x.Id == 1200).Message);

            await tray.Tap(1200);
            var navigation = _app.App.MainPage.Navigation;
            // Tapping the reminder must push CommentPage. Popping to root afterwards hands later
            // tests the root page.
            Assert.True(await AppFixture.WaitFor(() => navigation.NavigationStack.Last() is CommentPage));
            await AppFixture.OnUi(() => navigation.PopToRootAsync());

            var telemetry = Task<TelemetaryTrackingTask>();
            await telemetry.ExecuteAsync(new BackgroundTaskExecutionContext());
            // Allows up to 40 seconds for telemetry carrying this job id to reach the server.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/telemetary").Result.Any(x => (string)x["JobId"] == "JOB-T41"), 40));
            await telemetry.ExecuteAsync(new BackgroundTaskExecutionContext());
            // A second run while the device is still inside the radius leaves the period at 15
            // minutes.
            Assert.Equal(TimeSpan.FromMinutes(15), telemetry.Period);

            DeviceState.Location = new Location(-33.60, 18.90);
            await telemetry.ExecuteAsync(new BackgroundTaskExecutionContext());
            // Moving 0.1 degrees of latitude away changes the period to 5 minutes. The period
            // therefore depends on where the device is relative to the step.
            Assert.Equal(TimeSpan.FromMinutes(5), telemetry.Period);

            await _app.Resolve<ICommandDispatcher>().DispatchAsync(new JobSaveCommand { Id = "JOB-T41", JobStatus = JobStatus.Completed, LastUpdated = DateTimeOffset.UtcNow });
        }

        [Fact]
        public void The_assistant_heads_for_the_first_open_step_and_checks_its_radius()
        {
            var job = new JobModel { Id = "JOB-T43" };
            // Step 0 is already completed, so it becomes the source, and the first open step,
            // order 1, becomes the destination.
            job.SetJobSteps(
                new LocationBasedJobStepDetail { Order = 0, Completed = true, Type = JobStepType.EnRouteToPackDepot, GpsCoordinates = "-33.70,18.90", ResolvedType = typeof(LocationBasedJobStepDetail) },
                new LocationBasedJobStepDetail { Order = 1, Type = JobStepType.ArrivedAtPackDepot, GpsCoordinates = "-33.70,18.90", GpsRadius = "1", ResolvedType = typeof(LocationBasedJobStepDetail) },
                new WeightCaptureJobStepDetailModel { Order = 2, Type = JobStepType.WeightCapture, ResolvedType = typeof(WeightCaptureJobStepDetailModel) });

            // The position is 0.005 degrees from step 1's point on each axis. The geofence check
            // passes for it but fails for a point 0.1 degrees further south.
            var context = new AssistantContext(job, new Position(-33.705, 18.905), null);

            Assert.Equal(0, context.SourceStep.JobStep.Order);
            Assert.Equal(1, context.DestinationStep.JobStep.Order);
            Assert.True(context.DestinationStep.IsInsideGeofence(context.CurrentPosition));
            Assert.False(context.DestinationStep.IsInsideGeofence(new Position(-33.80, 18.90)));
        }

        [Fact]
        public async Task A_yes_to_an_en_route_reminder_without_a_fix_still_completes_the_step()
        {
            var job = await _app.AddJobAsync("JOB-T42", JobStatus.InProgress, new DateTime(2027, 6, 2, 8, 0, 0),
                new LocationBasedJobStepDetail { Title = "En route to Farm T", Type = JobStepType.EnRouteToPackDepot, Name = "Farm T" });
            // Builds the reminder directly from a position well away from the step instead of
            // waiting for the automation task.
            var reminder = new StepAutomationContext(Task<StepAutomationAssistantTask>(), job, new Position(-33.60, 18.80), null);

            // With location off the handler has no fix, yet the step must still complete. Finally
            // turns location back on for other tests.
            DeviceState.LocationOn = false;
            try
            {
                await _app.Resolve<IEventDispatcher>().RaiseEventAsync(new StepAutomationNotificationAction(reminder));
                // Polls for a post under this job's step path on the server.
                Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/JobStepDetail/JOB-T42-0").Result.Any(), 40), "the step was not completed");
            }
            finally
            {
                DeviceState.LocationOn = true;
            }
        }

        [Fact]
        public async Task Two_command_syncs_started_together_upload_once()
        {
            // The account query stays pending until both runs have started, so the two runs
            // overlap inside the job.
            var account = new TaskCompletionSource<object>();
            // One queued command and a 300 ms upload give the second run time to find the first
            // still syncing.
            var dispatcher = new AppRulesTests.FakeDispatcher
            {
                Answer = x => x is CurrentAccountQuery ? account.Task
                    : x is RestCommandQuery ? System.Threading.Tasks.Task.FromResult<object>(new Paged<RestCommandModel>(new[] { new RestCommandModel() }, 1, 0))
                    : System.Threading.Tasks.Task.Delay(300).ContinueWith(t => (object)new CommandResponse())
            };
            var job = new BackgroundSyncCommandsJob(dispatcher, null, dispatcher);
            // Syncing is a static flag. The app's own sync must be over first, or this test would
            // watch that sync instead.
            Assert.True(await AppFixture.WaitFor(() => !BackgroundSyncCommandsJob.Syncing), "the app's own sync never ended");

            var runs = System.Threading.Tasks.Task.WhenAll(job.ExecuteAsync(null), job.ExecuteAsync(null));
            account.SetResult(new global::Xamarin.Auth.Account());
            await runs;

            // Only command dispatches are counted, so 1 means the command was uploaded once.
            Assert.Equal(1, dispatcher.Commands);
        }

        [Fact]
        public async Task Saving_a_job_that_is_not_cached_still_sends_it()
        {
            // JOB-T44 was never cached locally, yet the save must still succeed and reach the
            // server.
            var response = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new JobSaveCommand { Id = "JOB-T44", JobStatus = JobStatus.Accepted, LastUpdated = DateTimeOffset.UtcNow });

            Assert.True(response.Success);
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/Job").Result.Any(x => (string)x["Id"] == "JOB-T44"), 40));
        }

        /// <summary>
        /// Counts its own runs. Period and RunOnForeground decide whether the runner picks it up.
        /// </summary>
        public class CountingTask : IRecurringBackgroundTask
        {
            public CountingTask(TimeSpan period, bool runOnForeground = true)
            {
                Period = period;
                RunOnForeground = runOnForeground;
            }

            public int Runs { get; private set; }

            public TimeSpan? Period { get; set; }

            public bool RunOnForeground { get; }

            public System.Threading.Tasks.Task ExecuteAsync(BackgroundTaskExecutionContext context)
            {
                Runs++;
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }

        [Fact]
        public async Task The_runner_runs_each_task_when_its_period_is_due_and_stops_on_sleep()
        {
            // The runner is process-wide: the app's own start must be over, and its tasks run again after.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any() == true));
            // A 50 ms period is due quickly and often, and 10 minutes never falls due within the
            // test. The background-only task must be skipped while the app is in the foreground.
            var due = new CountingTask(TimeSpan.FromMilliseconds(50));
            var notDue = new CountingTask(TimeSpan.FromMinutes(10));
            var backgroundOnly = new CountingTask(TimeSpan.FromMilliseconds(50), runOnForeground: false);

            await new BackgroundTaskRunner(new IBackgroundTask[] { due, notDue, backgroundOnly }).Start();
            Assert.True(await AppFixture.WaitFor(() => due.Runs >= 2, 10));
            // Stop is static, acting on the one process-wide runner. The 200 ms pause lets any run
            // in flight finish before the count is read.
            BackgroundTaskRunner.Stop();
            await System.Threading.Tasks.Task.Delay(200);
            var runs = due.Runs;

            Assert.Equal(0, notDue.Runs);
            Assert.Equal(0, backgroundOnly.Runs);
            // A further 300 ms, six of the due task's periods, must add no runs once the runner is
            // stopped.
            await System.Threading.Tasks.Task.Delay(300);
            Assert.Equal(runs, due.Runs);
            // Restarts the runner with the app's own tasks so later tests find them running.
            await new BackgroundTaskRunner(_app.Resolve<System.Collections.Generic.IEnumerable<IBackgroundTask>>()).Start();
        }
    }
}
