/*
 * Runs app-level rules against the shared AppFixture. It covers container and page wiring,
 * sign-out while offline, push subscription and its retry, and the authenticator's challenge
 * lifecycle. It also covers the dialog spinner, container number validation and the SQLite
 * repository. Tests that change DeviceState put it back in finally, because every class in the app
 * collection shares that state. FakeDispatcher takes the place of the command and query pipeline
 * where a test needs scripted answers and a command count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Acr.UserDialogs;
using Common.Commands;
using Common.Configuration;
using Common.Contracts.Accounts;
using Common.Events;
using Common.Push.Contracts.Subscribing;
using Common.Queries;
using Common.Storage;
using Common.Validation;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Contracts.Models.Mobile;
using Mobile.Domain;
using Mobile.Handlers.PushNotifications;
using Mobile.Services;
using Mobile.Validation;
using Mobile.Views;
using SimpleInjector;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xunit;

namespace Tests.Mobile
{
    /// <summary>
    /// Shares one AppFixture with the other app-collection classes, so xUnit runs them one after
    /// another, never in parallel.
    /// </summary>
    [Collection("app")]
    public class AppRulesTests
    {
        private readonly AppFixture _app;

        public AppRulesTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new instance for every test, so Activate runs before each one.
            _app.Activate();
        }

        [Fact]
        public void The_container_resolves_every_registration_and_each_page_gets_its_view_model()
        {
            var container = Assert.IsType<Container>(_app.Resolve<IServiceProvider>());
            // VerifyOnly builds every registration without running the container's diagnostics.
            container.Verify(VerificationOption.VerifyOnly);

            // Uses a real new job if sign-in has already loaded one, and a bare model otherwise,
            // so the pages can be built either way.
            var job = _app.Main.NewJobs?.FirstOrDefault() ?? new JobModel { Id = "JOB-X" };
            var pages = new global::Xamarin.Forms.Page[]
            {
                new ProfilePage(), new SyncCommandsPage(), new StepChecklistPage(job), new CommentPage(job, null),
                new ShareCurrentLoadPage(job), new CompletedJobDetailPage(job)
            };
            Assert.All(pages, page => Assert.NotNull(page.BindingContext));
        }

        [Fact]
        public async Task Sign_out_is_refused_while_offline()
        {
            // DeviceState is process-wide, so finally restores Internet access for the tests that
            // follow.
            DeviceState.SetNetwork(NetworkAccess.None);
            try
            {
                var response = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new SignOutCommand());
                Assert.Contains(response.Validation, x => x.Message == "You cannot sign out while you are offline");
            }
            finally
            {
                DeviceState.SetNetwork(NetworkAccess.Internet);
            }
        }

        [Fact]
        public async Task Subscribing_to_the_push_hub_brings_back_a_registration_id()
        {
            var command = new SubscribeCommand { ClientId = "mobile", Handle = "token-1", Platform = "Android", Tags = new List<string> { "user:test" } };

            var response = await _app.Resolve<ICommandDispatcher>().DispatchAsync(command);

            Assert.True(response.Success);
            // The handler writes the registration id back onto the command object it was given.
            Assert.False(string.IsNullOrEmpty(command.RegistrationId));
        }

        [Fact]
        public async Task A_faulted_or_refused_push_subscribe_is_tried_again_after_a_wait()
        {
            // Waits for sign-in so that CurrentAccountQuery below has an account to return.
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any() == true), "the app never signed in");
            var release = false;
            var hub = new FakeDispatcher();
            // The first subscribe throws. Later ones are refused with a validation result until
            // release is set, so the handler meets both a fault and a refusal.
            hub.Answer = x => hub.Commands == 1 ? throw new InvalidOperationException("hub down")
                : Task.FromResult<object>(release ? new CommandResponse() : new CommandResponse(new[] { new ValidationResult("refused") }));
            global::Plugin.PushNotification.CrossPushNotification.SetToken("t-retry");
            var handler = new RegisterPushNotificationsEventHandler(_app.Resolve<IConfiguration>(), hub, _app.Resolve<IKeyValueStorage>(), _app.Resolve<IEventDispatcher>());
            var account = await _app.Resolve<IQueryDispatcher>().DispatchAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery());

            await handler.HandleAsync(new SignInEvent { Account = account });

            // At least two calls within 5 seconds show that the throw did not end the retries.
            Assert.True(await AppFixture.WaitFor(() => hub.Commands >= 2, 5), "a faulted subscribe ended the retries");
            await Task.Delay(1000);
            // After one more second, no more than three calls may exist. Retries must be spaced by
            // a wait, not fired back to back.
            Assert.True(hub.Commands <= 3, $"{hub.Commands} subscribes without a wait");
            // From here on, any later retry gets a successful response.
            release = true;
        }

        [Fact]
        public async Task A_failed_sign_in_ends_the_challenge_and_frees_it()
        {
            // Every dispatch throws, so the sign-in behind the challenge fails.
            var authenticator = new AlbeRaAuthenticator(_app.Resolve<IConfiguration>(), new FakeDispatcher { Answer = x => throw new InvalidOperationException("sign-in failed") });

            var challenge = authenticator.HandleChallenge(null, null, null, null);

            // The challenge task must fault with the dispatcher's exception within ten seconds
            // rather than hang.
            await Assert.ThrowsAsync<InvalidOperationException>(() => challenge.WaitAsync(TimeSpan.FromSeconds(10)));
            // After the failure, the authenticator must again report that it can take a new
            // challenge.
            Assert.True(await AppFixture.WaitFor(() => authenticator.CanHandleChallenge(null, null, null, null), 5));
        }

        [Fact]
        public async Task A_toast_queued_before_the_spinner_leaves_it_to_be_hidden()
        {
            var dialogs = new DialogService();
            // Queues the toast and then the spinner on the UI thread. The empty OnUi call after it
            // lets both queued calls run before the spinner is hidden.
            await AppFixture.OnUi(() =>
            {
                dialogs.InformationAsync("Saved");
                dialogs.ShowLoadingAsync("Loading");
            });
            await AppFixture.OnUi(() => { });

            await dialogs.HideLoadingAsync();

            // LoadingText going back to null is how the test sees that the spinner is gone.
            Assert.True(await AppFixture.WaitFor(() => UserDialogs.Instance.LoadingText == null, 5), "the spinner stayed up");
        }

        [Theory]
        [InlineData("CSQU3054383", true)]
        [InlineData("CSQU3054384", false)]
        [InlineData("csqu3054383", false)]
        [InlineData("CSQX3054383", false)]
        public void ISO6346_checks_shape_and_check_digit(string number, bool valid)
        {
            // Item1 of the returned tuple is the pass or fail flag. The cases change only the
            // check digit, the case of the owner code, or the category letter.
            Assert.Equal(valid, ISO6346.Validate(number).Item1);
        }

        [Fact]
        public async Task SqliteRepository_keeps_entities_across_instances_and_removes_all_on_null()
        {
            var upload = new UploadModel { Identifier = Guid.NewGuid(), Name = "certificate.pdf" };
            // Two separate repository instances add the same Identifier. The second add must
            // replace the stored row, and the data must outlive each instance.
            await new SqliteRepository<UploadModel>().AddAsync(upload);
            upload.Name = "renamed.pdf";
            await new SqliteRepository<UploadModel>().AddAsync(upload);

            var stored = new SqliteRepository<UploadModel>();
            Assert.Equal("renamed.pdf", Assert.Single(stored.GetList(null), x => x.Identifier == upload.Identifier).Name);

            // Passing null to RemoveAsync removes every stored entity.
            await stored.RemoveAsync(null);
            Assert.Empty(new SqliteRepository<UploadModel>().GetList(null));
        }

        /// <summary>
        /// Answers each command or query with what Answer gives for it, counting the commands.
        /// </summary>
        public sealed class FakeDispatcher : ICommandDispatcher, IQueryDispatcher
        {
            /// <summary>
            /// A public field, so Interlocked can increment it by reference when dispatches
            /// overlap.
            /// </summary>
            public int Commands;

            public Func<object, Task<object>> Answer { get; set; }

            public async Task<ICommandResponse> DispatchAsync<T>(T command)
            {
                Interlocked.Increment(ref Commands);
                // Commands is counted before Answer runs, so a throwing Answer still counts as a
                // call while the returned task faults.
                return (ICommandResponse)await Answer(command);
            }

            /// <summary>
            /// Queries are not counted. A null query is replaced by a new TQuery before Answer sees
            /// it.
            /// </summary>
            async Task<TResult> IQueryDispatcher.DispatchAsync<TQuery, TResult>(TQuery query) => (TResult)await Answer(query ?? new TQuery());

            /// <summary>
            /// Only the async command path and the async query path are supported. Every other
            /// overload throws NotSupportedException.
            /// </summary>
            public ICommandResponse Dispatch<T>(T command) => throw new NotSupportedException();

            public ICommandResponse<TResponse> Dispatch<T, TResponse>(T command) => throw new NotSupportedException();

            public Task<ICommandResponse<TResponse>> DispatchAsync<T, TResponse>(T command) => throw new NotSupportedException();

            TResult IQueryDispatcher.Dispatch<TQuery, TResult>(TQuery query) => throw new NotSupportedException();
        }
    }
}
