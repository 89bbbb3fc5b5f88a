/*
 * Drives the app's main screen through the shared AppFixture. Each test adds a job with
 * AddJobAsync and polls with WaitFor until the view model's job lists show it. It then runs a
 * command on the UI thread through OnUi and checks both the lists and the JSON bodies the backend
 * recorded at /api/Job, read back through ReceivedAsync. All tests drive one running app, so each
 * job gets its own id, and any state a test changes (alert handler, network, an in-progress job)
 * is put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Contracts.Accounts;
using Contracts.Commands;
using Contracts.Enumerations;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xunit;

namespace Tests.Mobile
{
    /// <summary>
    /// xUnit hands every class in the "app" collection the same AppFixture and never runs them at
    /// the same time, so the one app and backend are only driven by one test at a time.
    /// </summary>
    [Collection("app")]
    public class MainScreenTests
    {
        private readonly AppFixture _app;

        public MainScreenTests(AppFixture app)
        {
            _app = app;
            // Called for every test, because xUnit constructs a new instance of the class for each
            // test method.
            _app.Activate();
        }

        [Fact]
        public async Task Accepting_a_new_job_moves_it_to_Accepted_and_posts_it()
        {
            await _app.AddJobAsync("JOB-T11", JobStatus.New, new DateTime(2027, 1, 10, 8, 0, 0));
            // The job reaches NewJobs only after the app has synced it, so the test waits first;
            // the Single below would throw if the job were not there yet.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T11")));

            // Commands are executed through OnUi so they run on the UI thread, as a bound command
            // would.
            await AppFixture.OnUi(() => _app.Main.AcceptJobCommand.Execute(_app.Main.NewJobs.Single(x => x.Id == "JOB-T11")));

            Assert.True(await AppFixture.WaitFor(() => _app.Main.AcceptedJobs.Any(x => x.Id == "JOB-T11")));
            Assert.True(_app.Main.HasAcceptedJobs);
            // The polled condition blocks on ReceivedAsync with Result; it passes once any body
            // posted for JOB-T11 carries the status number 1 this test expects after accepting.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/Job").Result.Any(x => (string)x["Id"] == "JOB-T11" && (int)x["JobStatus"] == 1)));
        }

        [Fact]
        public async Task A_job_on_the_day_of_an_accepted_one_is_a_conflict_that_must_be_confirmed()
        {
            // JOB-T12 (accepted) and JOB-T13 (new) fall on the same day at different hours, while
            // JOB-T14 is a day later, so only JOB-T13 should be flagged as conflicting.
            await _app.AddJobAsync("JOB-T12", JobStatus.Accepted, new DateTime(2027, 2, 1, 6, 0, 0));
            await _app.AddJobAsync("JOB-T13", JobStatus.New, new DateTime(2027, 2, 1, 14, 0, 0));
            await _app.AddJobAsync("JOB-T14", JobStatus.New, new DateTime(2027, 2, 2, 14, 0, 0));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T13" && x.HasConflicts)));
            Assert.False(_app.Main.NewJobs.Single(x => x.Id == "JOB-T14").HasConflicts);

            var alerts = new List<string>();
            // Records every alert's message and returns false to each one; alerts[0] is expected
            // from viewing the conflicts and alerts[1] from the accept attempt.
            _app.OnAlert = alert =>
            {
                alerts.Add(alert.Message);
                return false;
            };
            try
            {
                var conflicting = _app.Main.NewJobs.Single(x => x.Id == "JOB-T13");
                await AppFixture.OnUi(() => _app.Main.ViewJobConflictsCommand.Execute(conflicting));
                await AppFixture.OnUi(() => _app.Main.AcceptJobCommand.Execute(conflicting));
                Assert.True(await AppFixture.WaitFor(() => alerts.Count == 2));
            }
            finally
            {
                // Puts back a handler that returns true to every alert, so later tests in the
                // collection do not inherit this test's answers.
                _app.OnAlert = alert => true;
            }

            // The first alert must mention BK-JOB-T12, which ties the conflict to the accepted job
            // JOB-T12.
            Assert.Contains("BK-JOB-T12", alerts[0]);
            Assert.StartsWith("This job has conflicts", alerts[1]);
            // A fixed delay, not WaitFor, because the test must show that something did not
            // happen: the refused accept must not move JOB-T13 out of NewJobs.
            await Task.Delay(500);
            Assert.Contains(_app.Main.NewJobs, x => x.Id == "JOB-T13");
        }

        [Fact]
        public async Task A_rejection_made_offline_waits_in_the_queue_and_goes_out_when_the_network_returns()
        {
            await _app.AddJobAsync("JOB-T15", JobStatus.New, new DateTime(2027, 3, 1, 8, 0, 0));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T15")));

            // With the network off, the rejection cannot be posted and has to stay queued on the
            // device.
            DeviceState.SetNetwork(NetworkAccess.None);
            try
            {
                await AppFixture.OnUi(() => _app.Main.RejectJobCommand.Execute(_app.Main.NewJobs.Single(x => x.Id == "JOB-T15")));
                Assert.True(await AppFixture.WaitFor(() => _app.Main.RejectedJobs.Any(x => x.Id == "JOB-T15")));

                // A sign-out attempt is used as a probe: its validation results must warn about
                // unsynchronized work, which shows the rejection is still queued.
                var signOut = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new SignOutCommand());
                Assert.Contains(signOut.Validation, x => x.Message == "You still have unsynchronized work, you will lose this information.");
                await Task.Delay(2000);
            }
            finally
            {
                DeviceState.SetNetwork(NetworkAccess.Internet);
            }

            // Checked straight after the network returns: nothing for JOB-T15 may have reached the
            // backend while the device was offline.
            Assert.DoesNotContain(await AppFixture.ReceivedAsync("/api/Job"), x => (string)x["Id"] == "JOB-T15");
            // The longer timeout passed to WaitFor leaves room for the queued rejection to be sent
            // once the network is back; the expected status number here is 4.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/Job").Result.Any(x => (string)x["Id"] == "JOB-T15" && (int)x["JobStatus"] == 4), 60));
        }

        [Fact]
        public async Task Reopen_and_cancel_reset_an_in_progress_job_only_while_none_of_its_steps_is_completed()
        {
            // JOB-T16 starts completed but with its only step not completed, so it can be reopened
            // and then cancelled back to a new job.
            await _app.AddJobAsync("JOB-T16", JobStatus.Completed, new DateTime(2027, 3, 5, 8, 0, 0),
                new LocationBasedJobStepDetail { Title = "En route", Type = JobStepType.EnRouteToEmptyDepot, Name = "Depot T" });
            Assert.True(await AppFixture.WaitFor(() => _app.Main.CompletedJobs.Any(x => x.Id == "JOB-T16") && _app.Main.InProgressJob == null));
            await AppFixture.OnUi(() => _app.Main.ReopenCompletedJobCommand.Execute(_app.Main.CompletedJobs.Single(x => x.Id == "JOB-T16")));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.InProgressJob?.Id == "JOB-T16"));
            // The cancel command takes no parameter; it acts on whichever job is currently
            // InProgressJob.
            await AppFixture.OnUi(() => _app.Main.CancelInProgressJobCommand.Execute(null));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T16") && _app.Main.InProgressJob == null));
            // Until the reset reaches the backend, a pull sync may bring back the reopened state.
            Assert.True(await AppFixture.WaitFor(() => AppFixture.ReceivedAsync("/api/Job").Result.Any(x => (string)x["Id"] == "JOB-T16" && (int)x["JobStatus"] == 0)));
            // After the reset has reached the backend, the job must still be in NewJobs with
            // nothing in progress.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T16") && _app.Main.InProgressJob == null));

            // JOB-T17 is in progress and its only step is already completed, so cancelling it must
            // be refused.
            await _app.AddJobAsync("JOB-T17", JobStatus.InProgress, new DateTime(2027, 3, 6, 8, 0, 0),
                new LocationBasedJobStepDetail { Title = "En route", Type = JobStepType.EnRouteToEmptyDepot, Name = "Depot T", Completed = true });
            try
            {
                Assert.True(await AppFixture.WaitFor(() => _app.Main.InProgressJob?.Id == "JOB-T17" && _app.Main.JobStarted));
                await AppFixture.OnUi(() => _app.Main.CancelInProgressJobCommand.Execute(null));
                // Again a fixed delay, because the test proves that the cancel changed nothing.
                await Task.Delay(1000);
                Assert.Equal("JOB-T17", _app.Main.InProgressJob?.Id);
            }
            finally
            {
                // Saves JOB-T17 as completed, so it is no longer the in-progress job when later
                // tests in the collection run.
                await _app.Resolve<ICommandDispatcher>().DispatchAsync(new JobSaveCommand { Id = "JOB-T17", JobStatus = JobStatus.Completed, LastUpdated = DateTimeOffset.UtcNow });
            }
        }

        [Fact]
        public async Task A_job_deleted_on_the_backend_disappears_after_the_sync()
        {
            // AddJobAsync returns the job model, which is edited and published again below.
            var job = await _app.AddJobAsync("JOB-T18", JobStatus.New, new DateTime(2027, 3, 7, 8, 0, 0));
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs.Any(x => x.Id == "JOB-T18")));

            job.Deleted = true;
            // Republishing the same job with Deleted set is the change the app's sync must act on
            // by dropping the job from NewJobs.
            await _app.PublishAsync(job);

            Assert.True(await AppFixture.WaitFor(() => !_app.Main.NewJobs.Any(x => x.Id == "JOB-T18")));
        }
    }
}
