/*
 * Shared helpers for the REST tests. TestServer records requests and answers them through a
 * replaceable Reply. TestApi maps FindJobs and SaveJob onto a "jobs" resource under the configured
 * base address, and the test switches it online or offline. LocalSaveJobHandler, StubHandler and
 * Recorder give the tests controllable handlers. RestTestKit.Wire builds the service container
 * with list-backed repositories for queued commands and sync status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Common.Services;
using Common.Validation;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests.Rest
{
    /// <summary>
    /// DisableParallelization stops tests in this collection from running alongside any other
    /// tests, which matters because Wire replaces a global resolver.
    /// </summary>
    [CollectionDefinition("Rest", DisableParallelization = true)]
    public class RestCollection
    {
    }

    public class SaveJob
    {
        public string Name { get; set; }
    }

    public class FindJobs : PagedQuery
    {
        public string Text { get; set; }
    }

    public class Job
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// One recorded request: the method, the path without its query, the parsed query string and
    /// the whole body as text.
    /// </summary>
    public record Received(string Method, string Path, NameValueCollection Query, string Body);

    /// <summary>
    /// HTTP listener on a free 127.0.0.1 port; records each request and answers with Reply
    /// (status, JSON body or null).
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public TestServer()
        {
            // Binding to port 0 makes the OS choose a free port; the port is read and released so
            // HttpListener can listen on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            // The serve loop runs in the background for the server's lifetime; the constructor
            // returns once listening has started.
            Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();

        /// <summary>
        /// By default every request is answered with 200 and an empty JSON object.
        /// </summary>
        public Func<Received, (int Status, string Json)> Reply { get; set; } = r => (200, "{}");

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once Dispose closes the listener, and that ends the
                    // loop without an error.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // The body is read in full before Reply is called, and requests are handled one at
                // a time in arrival order.
                var request = new Received(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString, new StreamReader(context.Request.InputStream).ReadToEnd());
                Requests.Enqueue(request);

                var (status, json) = Reply(request);
                context.Response.StatusCode = status;
                // A null Json sends the status alone, with no body and no content type.
                if (json != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Offline and polling settings in one place; schedules none until OfflineScheduleFactory is set.
    /// </summary>
    public class TestConfiguration : RestApiConfiguration, IOfflineRestApiConfiguration, IIsOnlinePollingRestApiConfiguration
    {
        public OfflineRestApiBehaviour Behaviour { get; set; }

        public List<Type> RequireOfflineTypes { get; } = new List<Type>();

        public List<Type> RequireOnlineTypes { get; } = new List<Type>();

        /// <summary>
        /// By default no offline schedule is returned for any sync command.
        /// </summary>
        public Func<SyncCommand, Task<RestApiOfflineSchedule[]>> OfflineScheduleFactory { get; set; } = c => Task.FromResult(new RestApiOfflineSchedule[0]);

        public RestApiIsOnlineConfiguration IsOnline { get; } = new RestApiIsOnlineConfiguration();
    }

    /// <summary>
    /// An API whose reachability the test sets; FindJobs is GET jobs, SaveJob is POST jobs.
    /// </summary>
    public class TestApi : RestApi
    {
        private readonly TestConfiguration _configuration;

        public TestApi(TestConfiguration configuration)
        {
            _configuration = configuration;
        }

        public bool Online { get; set; }

        /// <summary>
        /// MapDelay postpones building the resource map, so a test can catch the API before it is
        /// mapped.
        /// </summary>
        public int MapDelay { get; set; }

        public override string Name => "test";

        public override Uri BaseUri => _configuration.BaseUri;

        public override bool IsOnline => Online;

        public override RestApiConfiguration Configuration => _configuration;

        protected override async Task CreateResourceMapAsync(IDictionary<Type, IRestOperationPartMapper> map)
        {
            await Task.Delay(MapDelay);
            map.MapGet<FindJobs>("jobs").MapPost<SaveJob>("jobs");
        }
    }

    /// <summary>
    /// A local SaveJob handler: Name "throw" throws, "invalid" answers a validation error.
    /// </summary>
    public class LocalSaveJobHandler : ICommandHandlerAsync<SaveJob, ICommandResponse>
    {
        public Task<ICommandResponse> ExecuteAsync(SaveJob command)
        {
            if (command.Name == "throw")
            {
                // Throws synchronously rather than returning a faulted task, because the method is
                // not async.
                throw new ArgumentException(command.Name);
            }

            // Every other name gets a response with an empty validation list.
            return Task.FromResult<ICommandResponse>(new CommandResponse(command.Name == "invalid" ? new[] { new ValidationResult("invalid") } : new ValidationResult[0]));
        }
    }

    /// <summary>
    /// Innermost HTTP handler that answers each request with the next response from Answer.
    /// </summary>
    public class StubHandler : HttpMessageHandler
    {
        public Func<HttpResponseMessage> Answer { get; set; }

        /// <summary>
        /// Calls Answer for each request, so it can return a fresh response every time; Answer must
        /// be set before the first request is sent.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(Answer());
    }

    public class Recorder<T> : IEventHandlerAsync<T>
    {
        /// <summary>
        /// A concurrent queue, since events may be raised on several threads.
        /// </summary>
        public ConcurrentQueue<T> Events { get; } = new ConcurrentQueue<T>();

        public Task HandleAsync(T raisedEvent)
        {
            Events.Enqueue(raisedEvent);
            return Task.CompletedTask;
        }
    }

    public static class RestTestKit
    {
        /// <summary>
        /// 006 dispatchers plus the REST stack, in-memory queues, and whatever register adds;
        /// the provider also becomes DependencyResolver's.
        /// </summary>
        public static ServiceProvider Wire(Action<IServiceCollection> register)
        {
            var services = new ServiceCollection();
            services.AddCommonServices().AddCommonRestServices();
            // Registered before register runs, so a test's own registrations for these types come
            // later and take precedence when resolved.
            services.AddSingleton<IRepository<RestCommandModel>>(new ListRepository<RestCommandModel>());
            services.AddSingleton<IRepository<SyncStatus>>(new ListRepository<SyncStatus>());
            register(services);

            var provider = services.BuildServiceProvider();
            // Code that resolves through DependencyResolver sees this provider until the next call
            // to Wire.
            DependencyResolver.SetResolver(provider);
            return provider;
        }

        public static async Task WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds, then checks once more, so a late
            // success still passes and a failure shows as an assertion.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            Assert.True(condition());
        }
    }
}
