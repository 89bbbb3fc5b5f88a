/*
 * Tests of the REST layer, run end to end against a local TestServer whose recorded Requests and
 * swappable Reply let each test check what went over the wire. Services come from Wire in
 * RestTestKit. The helpers at the top build the shared pieces. RestCommands routes commands the
 * way the app does. OfflineQueue pairs a queueing API with its in-memory command queue. Scheduled
 * and Schedule build an online API whose sync schedules page FindJobs one item at a time. The
 * "Rest" collection keeps xUnit from running these tests in parallel with each other, since
 * several of them wait on timers and server timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Queries;
using Common.Contracts.Sync;
using Common.Events;
using Common.Handlers.Commands;
using Common.Queries;
using Common.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Tests.Rest.RestTestKit;

namespace Tests.Rest
{
    [Collection("Rest")]
    public class RestTests
    {
        /// <summary>
        /// Commands routed as the app routes them: to the REST handlers when RestApiHelpers says
        /// an API maps them.
        /// </summary>
        private static ICommandDispatcher RestCommands(IServiceProvider provider)
        {
            // RestApiHelpers.MustHandleCommand picks the branch. Mapped commands go to handlers
            // from RestCommandHandlerResolver, which is fetched through a lambda over the
            // provider. Every other command goes to the provider's own ICommandDispatcher.
            return new ConditionalCommandDispatcher(RestApiHelpers.MustHandleCommand,
                DependencyResolverCommandDispatcher.UsingResolver(() => provider.GetService<RestCommandHandlerResolver>()),
                provider.GetService<ICommandDispatcher>());
        }

        /// <summary>
        /// Online is left unset, and the queueing tests depend on that: commands are stored and not
        /// sent until a test sets Online. The cast assumes Wire registers a ListRepository for
        /// IRepository&lt;RestCommandModel&gt;, which lets tests read its List directly.
        /// </summary>
        private static (TestApi, ServiceProvider, ListRepository<RestCommandModel>) OfflineQueue(TestServer server)
        {
            var api = new TestApi(new TestConfiguration { BaseUri = server.BaseUri, Behaviour = OfflineRestApiBehaviour.QueueRequests });
            var provider = Wire(s => s.AddSingleton<IRestApi>(api));
            return (api, provider, (ListRepository<RestCommandModel>)provider.GetService<IRepository<RestCommandModel>>());
        }

        private static TestApi Scheduled(TestServer server, params RestApiOfflineSchedule[] schedules)
        {
            // The schedule factory ignores its argument and hands back the same array on every
            // call. Online is set so a SyncCommand actually issues requests.
            return new TestApi(new TestConfiguration { BaseUri = server.BaseUri, OfflineScheduleFactory = c => Task.FromResult(schedules) }) { Online = true };
        }

        private static RestApiOfflineSchedule Schedule<T>(TimeSpan? interval = null)
        {
            // The schedule is named after T and stores its List<T> results in the repository of T.
            // With PageSize 1 and Page taken from the sync status, each request fetches one item.
            // A null interval puts no limit on how often it syncs.
            return new RestApiOfflineSchedule { Name = typeof(T).Name, QueryFactory = status => new FindJobs { Page = status.Page, PageSize = 1 }, ReturnType = typeof(List<T>), RepositoryType = typeof(T), Interval = interval };
        }

        [Fact]
        public async Task A_mapped_query_goes_out_as_GET_with_its_query_string_and_its_JSON_answer_comes_back()
        {
            // Every request, whatever its path, gets the same two-job JSON array.
            using var server = new TestServer { Reply = r => (200, "[{\"Name\":\"a\"},{\"Name\":\"b\"}]") };
            var api = new TestApi(new TestConfiguration { BaseUri = server.BaseUri }) { Online = true };
            var provider = Wire(s => s.AddSingleton<IRestApi>(api));
            // This routes queries the same way RestCommands routes commands, with the provider's
            // IQueryDispatcher as the fallback.
            var queries = new ConditionalQueryDispatcher(RestApiHelpers.MustHandleQuery,
                DependencyResolverQueryDispatcher.UsingResolver(() => provider.GetService<RestQueryHandlerResolver>()),
                provider.GetService<IQueryDispatcher>());

            var jobs = await queries.DispatchAsync<FindJobs, List<Job>>(new FindJobs { Text = "a b", Page = 1, PageSize = 2 });

            Assert.Equal(new[] { "a", "b" }, jobs.Select(x => x.Name));
            var sent = Assert.Single(server.Requests);
            Assert.Equal(("GET", "/jobs"), (sent.Method, sent.Path));
            // "a b" comes back decoded exactly as sent, and the numbers arrive as their string
            // forms.
            Assert.Equal(("a b", "1", "2"), (sent.Query["Text"], sent.Query["Page"], sent.Query["PageSize"]));
        }

        [Fact]
        public async Task A_command_dispatched_offline_is_stored_and_sent_when_RestCommandSyncCommand_runs_online()
        {
            using var server = new TestServer();
            var (api, provider, queue) = OfflineQueue(server);

            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "a" });

            // The command was queued rather than sent. The stored model names its type by the
            // assembly-qualified name.
            var stored = Assert.Single(queue.List);
            Assert.Equal(typeof(SaveJob).AssemblyQualifiedName, stored.CommandType);
            Assert.Empty(server.Requests);

            // Going online sends nothing by itself. Only dispatching RestCommandSyncCommand drains
            // the queue.
            api.Online = true;
            await provider.GetService<ICommandDispatcher>().DispatchAsync(new RestCommandSyncCommand());

            var sent = Assert.Single(server.Requests);
            // The queued command is replayed as a POST whose body is the command serialized to
            // JSON.
            Assert.Equal(("POST", "/jobs", "{\"Name\":\"a\"}"), (sent.Method, sent.Path, sent.Body));
            Assert.True(stored.IsDispatched);
        }

        [Fact]
        public async Task A_failing_queued_command_keeps_its_error_and_stops_the_queue_behind_it()
        {
            // Every request fails with 500. The message field in the body is what the test expects
            // to find in the model's Error.
            using var server = new TestServer { Reply = r => (500, "{\"message\":\"job rejected\"}") };
            var (api, provider, queue) = OfflineQueue(server);
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "bad" });
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "good" });

            api.Online = true;
            // The sync surfaces the failure as an exception. After that, the first model carries
            // the error with ErrorCount 1, and the second model was never attempted.
            await Assert.ThrowsAnyAsync<Exception>(() => provider.GetService<ICommandDispatcher>().DispatchAsync(new RestCommandSyncCommand()));

            Assert.Contains("job rejected", queue.List[0].Error);
            Assert.Equal(1, queue.List[0].ErrorCount);
            Assert.False(queue.List[1].IsDispatched);
            Assert.Contains("bad", Assert.Single(server.Requests).Body);
        }

        [Fact]
        public async Task A_SyncCommand_pages_a_schedule_into_its_repository_and_stops_on_an_empty_page()
        {
            var pages = new[] { "[{\"Name\":\"a\"},{\"Name\":\"b\"}]", "[{\"Name\":\"c\"}]", "[]" };
            // The Page query value indexes the pages array. Page 0 yields a and b, page 1 yields
            // c, and page 2 yields the empty array that ends paging. A request for page 3 would
            // throw inside the reply.
            using var server = new TestServer { Reply = r => (200, pages[int.Parse(r.Query["Page"])]) };
            var configuration = new TestConfiguration
            {
                BaseUri = server.BaseUri,
                OfflineScheduleFactory = c => Task.FromResult(new[]
                {
                    new RestApiOfflineSchedule
                    {
                        Name = "Jobs",
                        QueryFactory = status => new FindJobs { Page = status.Page, PageSize = 2 },
                        ReturnType = typeof(List<Job>),
                        RepositoryType = typeof(Job)
                    }
                })
            };
            var jobs = new ListRepository<Job>();
            var provider = Wire(s => s.AddSingleton<IRestApi>(new TestApi(configuration) { Online = true }).AddSingleton<IRepository<Job>>(jobs));

            await provider.GetService<ICommandDispatcher>().DispatchAsync(new SyncCommand());

            Assert.Equal(new[] { "a", "b", "c" }, jobs.List.Select(x => x.Name));
            // Paging starts at 0 and stops right after the first empty page, so exactly three
            // requests are made.
            Assert.Equal(new[] { "0", "1", "2" }, server.Requests.Select(x => x.Query["Page"]));
        }

        [Fact]
        public async Task The_status_probe_flips_IsOnline_and_raises_ApiConnectivityChangedEvent()
        {
            // A null body: only the status code matters to the probe.
            using var server = new TestServer { Reply = r => (200, null) };
            // Under OfflineFirst the API reports offline until a probe succeeds, which the
            // assertion below relies on.
            var configuration = new TestConfiguration { BaseUri = server.BaseUri, Behaviour = OfflineRestApiBehaviour.OfflineFirst };
            // The first probe runs after 200 ms and later ones every 100 ms, so both flips happen
            // within a short wait.
            configuration.IsOnline.IsOnlinePollingStartIn = TimeSpan.FromMilliseconds(200);
            configuration.IsOnline.IsOnlinePollingInterval = TimeSpan.FromMilliseconds(100);
            var changes = new Recorder<ApiConnectivityChangedEvent>();
            var provider = Wire(s => s
                .AddSingleton<IRestApi>(p => new ConfigurableRestApi(configuration, p.GetService<IEventDispatcher>(), p.GetService<IRestService>()))
                .AddSingleton<IEventHandlerAsync<ApiConnectivityChangedEvent>>(changes));

            // The API is resolved from the provider so it receives the event dispatcher and
            // IRestService. It is disposed when the test ends.
            using var api = (ConfigurableRestApi)provider.GetService<IRestApi>();
            Assert.False(api.IsOnline);

            // The first successful probe sets IsOnline and raises exactly one event. The probe is
            // a HEAD request to /status.
            await WaitFor(() => api.IsOnline && changes.Events.Count == 1);
            Assert.Equal(("HEAD", "/status"), (server.Requests.First().Method, server.Requests.First().Path));

            // A 503 makes the next probe fail, which turns IsOnline off and raises a second event.
            server.Reply = r => (503, null);
            await WaitFor(() => !api.IsOnline && changes.Events.Count == 2);
            Assert.All(changes.Events, x => Assert.Same(api, x.RestApi));
        }

        [Fact]
        public async Task Two_first_ResolveOperationAsync_calls_at_once_both_find_the_mapped_operation()
        {
            // No request is made here, so the base URI only has to be well formed.
            var api = new TestApi(new TestConfiguration { BaseUri = new Uri("http://127.0.0.1/") }) { MapDelay = 100 };

            // Both calls are started before either is awaited. Each must come back with the POST
            // operation rather than null.
            var operations = await Task.WhenAll(api.ResolveOperationAsync(new SaveJob()), api.ResolveOperationAsync(new SaveJob()));

            Assert.All(operations, x => Assert.Equal("POST", x?.Method));
        }

        [Fact]
        public void A_WebException_under_a_wrapper_is_recorded_as_transient()
        {
            var model = new RestCommandModel { ErrorCount = 0 };

            // The WebException sits one level down as an InnerException. The handler still finds
            // it: its message is recorded, while ErrorCount stays at 0 as for a transient failure.
            new DefaultRestCommandModelHandlerExceptionHandler().HandleException(model, new Exception("wrapper", new WebException("down")));

            Assert.Contains("down", model.Error);
            Assert.Equal(0, model.ErrorCount);
        }

        [Fact]
        public async Task A_400_answer_becomes_validation_results_without_an_event_dispatcher()
        {
            using var server = new TestServer { Reply = r => (400, "{\"Name\":[\"required\"]}") };
            var (api, provider, queue) = OfflineQueue(server);
            api.Online = true;

            // The event dispatcher argument is null. A 400 body mapping a field name to messages
            // still becomes one validation entry, "required".
            var response = await new RestCommandRequestCommandHandler(provider.GetService<IRestService>(), queue, null, new[] { api }).PerformRequest(new SaveJob());

            Assert.Equal("required", Assert.Single(response.Validation).Message);
        }

        [Fact]
        public async Task RestCommandSyncCommand_skips_a_command_that_another_sync_dispatched_meanwhile()
        {
            using var server = new TestServer();
            var (api, provider, queue) = OfflineQueue(server);
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "a" });
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "b" });
            // While "a" is sent, another sync sends "b", which had failed once.
            server.Reply = r => { queue.List[1].ErrorCount = 0; queue.List[1].DispatchedOn = DateTime.UtcNow; return (200, "{}"); };

            api.Online = true;
            // Sending "a" marks "b" as dispatched with its errors cleared, as if another sync had
            // sent it. This sync must see that and skip "b", so only "a" reaches the server.
            await provider.GetService<ICommandDispatcher>().DispatchAsync(new RestCommandSyncCommand());

            Assert.Contains("\"a\"", Assert.Single(server.Requests).Body);
        }

        [Fact]
        public async Task A_SyncStopCommand_ends_the_paging_of_a_running_SyncCommand()
        {
            // The reply lambda captures both locals before they are set. commands is assigned
            // before any request is made.
            ICommandDispatcher commands = null;
            Task stop = null;
            using var server = new TestServer();
            server.Reply = r =>
            {
                // ??= dispatches SyncStopCommand only on the first request. The 300 ms sleep gives
                // the stop time to land before page 0 answers. Page 2 returns an empty array, so
                // paging would still end if the stop were ignored.
                stop ??= commands.DispatchAsync(new SyncStopCommand());
                Thread.Sleep(300);
                return (200, r.Query["Page"] == "2" ? "[]" : "[{\"Name\":\"a\"}]");
            };
            var provider = Wire(s => s.AddSingleton<IRestApi>(Scheduled(server, Schedule<Job>())).AddSingleton<IRepository<Job>>(new ListRepository<Job>()));
            commands = provider.GetService<ICommandDispatcher>();

            await commands.DispatchAsync(new SyncCommand());
            await stop;

            // Only page 0 was requested, so the stop ended paging before page 1.
            Assert.Single(server.Requests);
        }

        [Fact]
        public async Task A_schedule_within_its_interval_is_skipped_and_the_later_ones_still_sync()
        {
            using var server = new TestServer { Reply = r => (200, "[]") };
            var completed = new Recorder<SyncCompleted>();
            // The Job schedule has a one-hour interval. The SaveJob schedule has none.
            var provider = Wire(s => s.AddSingleton<IRestApi>(Scheduled(server, Schedule<Job>(TimeSpan.FromHours(1)), Schedule<SaveJob>()))
                .AddSingleton<IEventHandlerAsync<SyncCompleted>>(completed));
            // A SyncStatus for Job, keyed by the type's FullName and synced just now, puts the Job
            // schedule inside its interval.
            await provider.GetService<IRepository<SyncStatus>>().AddAsync(new SyncStatus { Type = typeof(Job).FullName, LastSync = DateTimeOffset.Now });

            await provider.GetService<ICommandDispatcher>().DispatchAsync(new SyncCommand());

            // Only the SaveJob schedule made a request, and its empty page ended it. One
            // SyncCompleted is still raised.
            Assert.Single(server.Requests);
            Assert.Single(completed.Events);
        }

        [Fact]
        public async Task RetryHttpMessageHandler_disposes_the_503_answer_that_it_retries()
        {
            var busy = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { Content = new StringContent("busy") };
            // The stub hands out the 503 first and then a 200. A zero RetryWait keeps the retry
            // from delaying the test.
            var answers = new Queue<HttpResponseMessage>(new[] { busy, new HttpResponseMessage(HttpStatusCode.OK) });
            using var client = new HttpMessageInvoker(new RetryHttpMessageHandler { RetryWait = TimeSpan.Zero }.WrapHttpMessageHandler(new StubHandler { Answer = answers.Dequeue }));

            var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/"), default);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Reading the 503's content throws ObjectDisposedException, which shows the retried
            // answer was disposed.
            await Assert.ThrowsAsync<ObjectDisposedException>(() => busy.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Saving_the_same_command_twice_queues_it_once()
        {
            var queue = new ListRepository<RestCommandModel>();
            var job = new SaveJob { Name = "a" };

            await new RestCommandActionHandler(queue).ExecuteAsync(new RestCommandSaveCommand { CommandInstance = job });
            // The same command instance is saved twice, so the queue must still hold a single
            // model.
            await new RestCommandActionHandler(queue).ExecuteAsync(new RestCommandSaveCommand { CommandInstance = job });

            Assert.Same(job, Assert.Single(queue.List).CommandInstance);
        }

        [Fact]
        public async Task The_rest_aware_dispatcher_sends_a_command_only_after_its_local_handler_succeeds()
        {
            using var server = new TestServer();
            var api = new TestApi(new TestConfiguration { BaseUri = server.BaseUri }) { Online = true };
            var provider = Wire(s => s.AddSingleton<IRestApi>(api));
            // The local dispatcher only knows LocalSaveJobHandler. The names "invalid" and "throw"
            // are what make it return an unsuccessful response or throw.
            var local = new DependencyResolverCommandDispatcher(new ServiceCollection().AddSingleton<ICommandHandlerAsync<SaveJob, ICommandResponse>, LocalSaveJobHandler>().BuildServiceProvider());
            var commands = new ServiceProviderRestAwareCommandDispatcher(new[] { api }, null, local, null, null, provider);

            Assert.False(commands.Dispatch(new SaveJob { Name = "invalid" }).Success);
            Assert.False((await commands.DispatchAsync(new SaveJob { Name = "invalid" })).Success);
            Assert.ThrowsAny<Exception>(() => commands.Dispatch(new SaveJob { Name = "throw" }));
            // Neither the failed response nor the exception let anything reach the server.
            Assert.Empty(server.Requests);
            await commands.DispatchAsync(new SaveJob { Name = "ok" });
            // Only after the local handler succeeds is the command sent to the API.
            Assert.Single(server.Requests);

            // A command with neither a local handler nor an API fails every time.
            Assert.Throws<InvalidOperationException>(() => commands.Dispatch(new Job()));
            // The async path fails the same way as the synchronous one.
            await Assert.ThrowsAsync<InvalidOperationException>(() => commands.DispatchAsync(new Job()));
        }
    }
}
