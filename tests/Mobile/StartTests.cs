/*
 * Checks app start-up in two ways. Sign-in, synced jobs and resolved settings are checked through
 * the shared in-process AppFixture. The location permission flow is checked through AppProcess,
 * which runs the built Mobile.Droid app as a separate dotnet process with its own data folder. The
 * process tests type console commands such as "location deny" and "answer Ok", poll the captured
 * output with Shows, and treat secure-storage.json in the data folder as the sign that the app
 * signed in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Common.Configuration;
using Common.Contracts.Accounts;
using Common.Queries;
using Contracts.Enumerations;
using Contracts.Models.Mobile;
using Mobile.Common.Configuration;
using Xamarin.Auth;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
        }

        [Fact]
        public async Task The_app_signs_in_and_shows_the_synced_new_jobs()
        {
            // The app signs in and syncs on start, so the jobs appear only after a wait; the
            // null-conditional covers NewJobs not having been set yet.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any(x => x.Id == "JOB-1004") == true), "the New tab never showed the sample's new jobs");
            Assert.Contains("JOB-1001", _app.Main.NewJobs.Select(x => x.Id));

            // The signed-in account is read through the query dispatcher rather than the UI.
            var account = await _app.Resolve<IQueryDispatcher>().DispatchAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery());
            Assert.Equal("D001", account.Username);
        }

        [Fact]
        public void The_shipped_settings_point_at_the_backend_stand_in()
        {
            var settings = _app.Resolve<AppSettings>();
            Assert.Equal("http://localhost:5080/api/", settings.ApiBase.ToString());
            Assert.Equal("http://localhost:5080/push/", settings.Push.BaseUri.ToString());
            Assert.Equal("http://localhost:5080", settings.IdentityServer.Authority);
            // GetAs is given an anonymous object with a ClientId property as the shape to read the
            // Push section into.
            Assert.Equal("mobile", _app.Resolve<IConfiguration>().GetAs("Push", new { ClientId = "" }).ClientId);
        }

        [Fact]
        public async Task A_refused_location_permission_shows_the_alert_and_ends_the_app_before_sign_in()
        {
            // Each process test gets a fresh temporary folder, so no stored sign-in from another
            // run is present.
            var data = Directory.CreateTempSubdirectory("mobile-test").FullName;
            using var app = new AppProcess(data);

            Assert.True(await AppFixture.WaitFor(() => app.Shows("uses your location data")), "no explanation alert");
            // Typed before the explanation alert is answered, so the permission request that
            // follows is refused.
            app.Type("location deny");
            app.Type("answer Ok");
            Assert.True(await AppFixture.WaitFor(() => app.Shows("you must grant all the location permissions")), "no refusal alert");
            app.Type("answer Ok");

            // Waits up to 30 seconds for the app to end by itself; false means it kept running
            // after the refusal.
            Assert.True(app.Process.WaitForExit(30000), "the app went on after the refusal");
            app.Process.WaitForExit(); // lets the redirected output drain before it is read
            // The test requires exit code 1 after the refusal.
            Assert.Equal(1, app.Process.ExitCode);
            Assert.True(app.Shows("-- the app has ended"));
            // With no secure-storage.json in the folder, sign-in never ran.
            Assert.False(File.Exists(Path.Combine(data, "secure-storage.json")), "the app signed in");
        }

        [Fact]
        public async Task A_returning_user_is_not_asked_again_and_the_stored_account_syncs()
        {
            // Both runs share this folder, so the second run sees what the first stored.
            var data = Directory.CreateTempSubdirectory("mobile-test").FullName;
            using (var first = new AppProcess(data))
            {
                Assert.True(await AppFixture.WaitFor(() => first.Shows("uses your location data")), "no explanation alert");
                // Nothing about location is typed in this run, so answering Ok leaves the
                // permission granted for the second run.
                first.Type("answer Ok");
                Assert.True(await AppFixture.WaitFor(() => File.Exists(Path.Combine(data, "secure-storage.json"))), "the app did not sign in");
                // "quit" ends the first run before the second starts on the same data folder.
                first.Type("quit");
                Assert.True(first.Process.WaitForExit(30000));
            }

            // Published before the second run starts, so the second run can only show BK-T01 by
            // syncing with the account stored by the first run.
            await _app.PublishAsync(new JobModel { Id = "JOB-T01", Identifier = Guid.NewGuid(), Status = JobStatus.New, PackDate = new DateTime(2027, 5, 1), BookingRef = "BK-T01", DriverNumber = "D001" });
            using var second = new AppProcess(data);
            // Typed up front: if the app asked for the permission again, it would be refused and
            // the refusal alert would appear, which the checks below rule out.
            second.Type("location deny");
            // A longer timeout, since a new process has to start and sync before the booking can
            // show.
            Assert.True(await AppFixture.WaitFor(() => second.Shows("BK-T01"), 40), "the stored account never synced");
            Assert.False(second.Shows("uses your location data"));
            Assert.False(second.Shows("you must grant all the location permissions"), "the granted permission was asked for again");
            second.Type("quit");
        }

        /// <summary>
        /// The app's own build run as the README starts it, in its own process, since a refusal ends it.
        /// </summary>
        private sealed class AppProcess : IDisposable
        {
            /// <summary>
            /// Holds every line the app writes to standard output; locked because output events
            /// arrive on another thread while Shows reads.
            /// </summary>
            private readonly StringBuilder _screen = new StringBuilder();

            public AppProcess(string data)
            {
                // The app's path comes from the test's own output folder with tests/bin swapped
                // for Mobile.Droid/bin, so both projects must be built into matching folder
                // layouts; all three streams are redirected so the test can type and read.
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("Mobile.Droid", "bin")), "Mobile.Droid.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                // MOBILE_APP_DATA points the app at the test's folder for the files it stores.
                start.Environment["MOBILE_APP_DATA"] = data;
                Process = Process.Start(start);
                Process.OutputDataReceived += (sender, line) => { lock (_screen) _screen.AppendLine(line.Data); };
                // Standard error is read and dropped, so a full error pipe cannot stall the app.
                Process.ErrorDataReceived += (sender, line) => { };
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }

            public Process Process { get; }

            public bool Shows(string text) { lock (_screen) return _screen.ToString().Contains(text); }

            public void Type(string line) => Process.StandardInput.WriteLine(line);

            public void Dispose()
            {
                // Gives the app ten seconds to exit after the test's last command, then kills it
                // so it does not outlive the test.
                if (!Process.WaitForExit(10000))
                {
                    Process.Kill();
                }
                Process.Dispose();
            }
        }
    }
}
