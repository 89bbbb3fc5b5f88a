using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Queries;
using Common.Contracts.Sync;
using Common.Events;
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
            return new ConditionalCommandDispatcher(RestApiHelpers.MustHandleCommand,
                DependencyResolverCommandDispatcher.UsingResolver(() => provider.GetService<RestCommandHandlerResolver>()),
                provider.GetService<ICommandDispatcher>());
        }

        private static (TestApi, ServiceProvider, ListRepository<RestCommandModel>) OfflineQueue(TestServer server)
        {
            var api = new TestApi(new TestConfiguration { BaseUri = server.BaseUri, Behaviour = OfflineRestApiBehaviour.QueueRequests });
            var provider = Wire(s => s.AddSingleton<IRestApi>(api));
            return (api, provider, (ListRepository<RestCommandModel>)provider.GetService<IRepository<RestCommandModel>>());
        }

        [Fact]
        public async Task A_mapped_query_goes_out_as_GET_with_its_query_string_and_its_JSON_answer_comes_back()
        {
            using var server = new TestServer { Reply = r => (200, "[{\"Name\":\"a\"},{\"Name\":\"b\"}]") };
            var api = new TestApi(new TestConfiguration { BaseUri = server.BaseUri }) { Online = true };
            var provider = Wire(s => s.AddSingleton<IRestApi>(api));
            var queries = new ConditionalQueryDispatcher(RestApiHelpers.MustHandleQuery,
                DependencyResolverQueryDispatcher.UsingResolver(() => provider.GetService<RestQueryHandlerResolver>()),
                provider.GetService<IQueryDispatcher>());

            var jobs = await queries.DispatchAsync<FindJobs, List<Job>>(new FindJobs { Text = "a b", Page = 1, PageSize = 2 });

            Assert.Equal(new[] { "a", "b" }, jobs.Select(x => x.Name));
            var sent = Assert.Single(server.Requests);
            Assert.Equal(("GET", "/jobs"), (sent.Method, sent.Path));
            Assert.Equal(("a b", "1", "2"), (sent.Query["Text"], sent.Query["Page"], sent.Query["PageSize"]));
        }

        [Fact]
        public async Task A_command_dispatched_offline_is_stored_and_sent_when_RestCommandSyncCommand_runs_online()
        {
            using var server = new TestServer();
            var (api, provider, queue) = OfflineQueue(server);

            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "a" });

            var stored = Assert.Single(queue.List);
            Assert.Equal(typeof(SaveJob).AssemblyQualifiedName, stored.CommandType);
            Assert.Empty(server.Requests);

            api.Online = true;
            await provider.GetService<ICommandDispatcher>().DispatchAsync(new RestCommandSyncCommand());

            var sent = Assert.Single(server.Requests);
            Assert.Equal(("POST", "/jobs", "{\"Name\":\"a\"}"), (sent.Method, sent.Path, sent.Body));
            Assert.True(stored.IsDispatched);
        }

        [Fact]
        public async Task A_failing_queued_command_keeps_its_error_and_stops_the_queue_behind_it()
        {
            using var server = new TestServer { Reply = r => (500, "{\"message\":\"job rejected\"}") };
            var (api, provider, queue) = OfflineQueue(server);
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "bad" });
            await RestCommands(provider).DispatchAsync(new SaveJob { Name = "good" });

            api.Online = true;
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
            Assert.Equal(new[] { "0", "1", "2" }, server.Requests.Select(x => x.Query["Page"]));
        }

        [Fact]
        public async Task The_status_probe_flips_IsOnline_and_raises_ApiConnectivityChangedEvent()
        {
            using var server = new TestServer { Reply = r => (200, null) };
            var configuration = new TestConfiguration { BaseUri = server.BaseUri, Behaviour = OfflineRestApiBehaviour.OfflineFirst };
            configuration.IsOnline.IsOnlinePollingStartIn = TimeSpan.FromMilliseconds(200);
            configuration.IsOnline.IsOnlinePollingInterval = TimeSpan.FromMilliseconds(100);
            var changes = new Recorder<ApiConnectivityChangedEvent>();
            var provider = Wire(s => s
                .AddSingleton<IRestApi>(p => new ConfigurableRestApi(configuration, p.GetService<IEventDispatcher>(), p.GetService<IRestService>()))
                .AddSingleton<IEventHandlerAsync<ApiConnectivityChangedEvent>>(changes));

            using var api = (ConfigurableRestApi)provider.GetService<IRestApi>();
            Assert.False(api.IsOnline);

            await WaitFor(() => api.IsOnline && changes.Events.Count == 1);
            Assert.Equal(("HEAD", "/status"), (server.Requests.First().Method, server.Requests.First().Path));

            server.Reply = r => (503, null);
            await WaitFor(() => !api.IsOnline && changes.Events.Count == 2);
            Assert.All(changes.Events, x => Assert.Same(api, x.RestApi));
        }
    }
}
