/*
 * Checks the Common command and query pipeline. Build sets up a ServiceProvider with a plain
 * handler, a numbering handler, one validator, the validation and event dispatchers, and recorders
 * that catch CommandValidationError and CommandDispatched events.
 * DependencyResolverCommandDispatcher resolves everything from that provider, so the tests read
 * results back from the same singletons it used. The query tests need no container. They wrap a
 * slow handler in CachingQueryHandlerDecorator over an in-memory distributed cache, route a
 * ConditionalQueryDispatcher between two fixed dispatchers, and drive ListRepository directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Commands;
using Common.Events;
using Common.Queries;
using Common.Validation;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Tests.Common
{
    public class CommandAndQueryDispatchTests
    {
        public class SaveCommand
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Records each command it runs, so a test can tell whether dispatch reached it. Build
        /// registers this very instance and returns it as well.
        /// </summary>
        public class SaveHandler : ICommandHandlerAsync<SaveCommand>
        {
            public List<SaveCommand> Executed { get; } = new List<SaveCommand>();

            public Task ExecuteAsync(SaveCommand command)
            {
                Executed.Add(command);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A SaveCommand whose Name is null or empty gives one result for member "Name". Any other
        /// command gives none, so a bare new SaveCommand() fails.
        /// </summary>
        public class NameRequired : IValidator<SaveCommand>
        {
            public IEnumerable<IValidationResult> Validate(SaveCommand argument)
            {
                return string.IsNullOrEmpty(argument.Name) ? new[] { new ValidationResult("Name", "Name is required") } : new IValidationResult[0];
            }
        }

        /// <summary>
        /// Build registers this as a singleton under its own type and, through a factory, as
        /// IEventHandler&lt;T&gt;. The list the dispatcher fills is therefore the one the test
        /// reads.
        /// </summary>
        public class Recorder<T> : IEventHandler<T>
        {
            public List<T> Events { get; } = new List<T>();

            public void Handle(T domainEvent)
            {
                Events.Add(domainEvent);
            }
        }

        /// <summary>
        /// Returns how many names it has seen so far, counting this one: the first command gives 1,
        /// the second 2.
        /// </summary>
        public class NumberingHandler : ICommandHandlerAsync<SaveCommand, int>
        {
            public List<string> Names { get; } = new List<string>();

            public Task<int> ExecuteAsync(SaveCommand command)
            {
                Names.Add(command.Name);
                return Task.FromResult(Names.Count);
            }
        }

        private static (ServiceProvider, SaveHandler) Build()
        {
            var handler = new SaveHandler();
            var services = new ServiceCollection();
            services.AddSingleton<ICommandHandlerAsync<SaveCommand>>(handler);
            services.AddSingleton<ICommandHandlerAsync<SaveCommand, int>, NumberingHandler>();
            services.AddSingleton<IValidator<SaveCommand>, NameRequired>();
            // The dispatchers get the provider itself, so they resolve validators and event
            // handlers from the same registrations as the tests.
            services.AddSingleton<IValidationDispatcher>(p => new DependencyResolverValidationDispatcher(p));
            services.AddSingleton<IEventDispatcher>(p => new EventDispatcher(p));
            services.AddSingleton<Recorder<CommandValidationError>>();
            services.AddSingleton<IEventHandler<CommandValidationError>>(p => p.GetService<Recorder<CommandValidationError>>());
            services.AddSingleton<Recorder<CommandDispatched<SaveCommand>>>();
            services.AddSingleton<IEventHandler<CommandDispatched<SaveCommand>>>(p => p.GetService<Recorder<CommandDispatched<SaveCommand>>>());
            return (services.BuildServiceProvider(), handler);
        }

        [Fact]
        public async Task A_failing_validator_stops_the_handler_and_raises_CommandValidationError()
        {
            var (provider, handler) = Build();
            var dispatcher = new DependencyResolverCommandDispatcher(provider);

            // Name is left null here, so NameRequired fails.
            var response = await dispatcher.DispatchAsync(new SaveCommand());

            Assert.False(response.Success);
            // The response enumerates its validation results; exactly one is expected, for Name.
            Assert.Equal("Name", Assert.Single(response).MemberName);
            // The handler must not have run once validation failed.
            Assert.Empty(handler.Executed);
            var raised = Assert.Single(provider.GetService<Recorder<CommandValidationError>>().Events);
            Assert.Equal("Name is required", raised.Results.Single().Message);
        }

        [Fact]
        public async Task A_valid_command_runs_its_handler_and_raises_CommandDispatched()
        {
            var (provider, handler) = Build();
            var dispatcher = new DependencyResolverCommandDispatcher(provider);
            var command = new SaveCommand { Name = "JOB-1" };

            var response = await dispatcher.DispatchAsync(command);

            Assert.True(response.Success);
            Assert.Same(command, Assert.Single(handler.Executed));
            // The wait lets a CommandDispatched event raised after DispatchAsync returns reach the
            // recorder before the check.
            await Task.Delay(50);
            Assert.Same(command, Assert.Single(provider.GetService<Recorder<CommandDispatched<SaveCommand>>>().Events).Command);
        }

        [Fact]
        public async Task Typed_async_dispatch_splits_a_bulk_command()
        {
            var (provider, _) = Build();
            var dispatcher = new DependencyResolverCommandDispatcher(provider);

            // The bulk holds one valid command ("A") and one with no name. The test expects one
            // validation result for Name, and only "A" reaching the numbering handler, so each
            // inner command is validated on its own and the invalid one skipped.
            var response = await dispatcher.DispatchAsync<BulkCommand, int>(new BulkCommand { Commands = new[] { new SaveCommand { Name = "A" }, new SaveCommand() } });

            Assert.Equal("Name", Assert.Single(response.Validation).MemberName);
            // The cast holds because NumberingHandler is registered as a singleton under the
            // interface, so this is the instance the dispatcher used.
            Assert.Equal(new[] { "A" }, ((NumberingHandler)provider.GetService<ICommandHandlerAsync<SaveCommand, int>>()).Names);
        }

        /// <summary>
        /// Each call sleeps 300 ms, then counts itself with Interlocked, so two overlapping runs
        /// would leave Calls at 2. It allows caching for one minute from now and forbids
        /// concurrency.
        /// </summary>
        public class SlowCountHandler : IQueryHandler<CountQuery, int>, ICachingQueryHandler
        {
            public int Calls;

            public int Handle(CountQuery query)
            {
                Thread.Sleep(300);
                return Interlocked.Increment(ref Calls);
            }

            public bool AllowCache(object query) => true;
            public TimeSpan? AbsoluteExpirationRelativeToNow => TimeSpan.FromMinutes(1);
            public DateTimeOffset? AbsoluteExpiration => null;
            public TimeSpan? SlidingExpiration => null;
            public bool AllowConcurrency => false;
        }

        [Fact]
        public async Task Caching_without_concurrency_runs_the_handler_once_for_two_concurrent_callers()
        {
            var handler = new SlowCountHandler();
            var decorator = new CachingQueryHandlerDecorator<CountQuery, int>(handler, new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())));

            // LongRunning gives each call its own thread, so the two calls overlap inside the 300
            // ms handler.
            Func<Task<int>> call = () => Task.Factory.StartNew(() => decorator.Handle(new CountQuery()), TaskCreationOptions.LongRunning);
            var results = await Task.WhenAll(call(), call());

            // One handler run and 1 for both callers means the second caller waited for the first
            // and then took the cached value.
            Assert.Equal(1, handler.Calls);
            Assert.Equal(new[] { 1, 1 }, results);
        }

        public class CountQuery
        {
            public bool Online { get; set; }
        }

        public class FixedDispatcher : IQueryDispatcher
        {
            private readonly int _answer;

            public FixedDispatcher(int answer)
            {
                _answer = answer;
            }

            /// <summary>
            /// The boxed int unboxes only when TResult is int; any other TResult throws
            /// InvalidCastException.
            /// </summary>
            public TResult Dispatch<TQuery, TResult>(TQuery query = null) where TQuery : class, new() => (TResult)(object)_answer;

            public Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query = null) where TQuery : class, new() => Task.FromResult((TResult)(object)_answer);
        }

        [Fact]
        public async Task ConditionalQueryDispatcher_takes_the_branch_its_condition_names()
        {
            // The condition is true only for an Online query asking for int. True routes to the
            // first dispatcher (answers 1), false to the second (answers 2).
            var dispatcher = new ConditionalQueryDispatcher((q, t) => Task.FromResult(((CountQuery)q).Online && t == typeof(int)), new FixedDispatcher(1), new FixedDispatcher(2));

            Assert.Equal(1, await dispatcher.DispatchAsync<CountQuery, int>(new CountQuery { Online = true }));
            Assert.Equal(2, await dispatcher.DispatchAsync<CountQuery, int>(new CountQuery { Online = false }));
            // The synchronous Dispatch follows the same async condition.
            Assert.Equal(1, dispatcher.Dispatch<CountQuery, int>(new CountQuery { Online = true }));
        }

        [Fact]
        public async Task ListRepository_upserts_equal_items_and_a_null_remove_clears_it()
        {
            var repository = new ListRepository<string>();

            await repository.AddAsync("a", "b");
            await repository.AddAsync("a");
            // Adding "a" again leaves one "a", now after "b", so an equal item is replaced and
            // moved to the end.
            Assert.Equal(new[] { "b", "a" }, repository.List);

            await repository.RemoveAsync("b");
            Assert.Equal(new[] { "a" }, repository.List);

            // A null argument empties the whole list instead of removing one item.
            await repository.RemoveAsync(null);
            Assert.Empty(repository.List);
        }
    }
}
