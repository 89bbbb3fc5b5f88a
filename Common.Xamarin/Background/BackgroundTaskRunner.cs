/*
 * Repeatedly runs the registered recurring tasks that are marked to run in the foreground, while
 * the app is in the foreground. Start and resume events start a fresh set of loops, and the sleep
 * event cancels them. One static cancellation source, guarded by a static lock, belongs to the
 * current run. Every runner instance therefore controls the same loops. Each loop waits one Period
 * and then executes its task, until cancelled or until Period becomes null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Contracts.UI.Events;
using Common.Events;
using Common.Logging;

namespace Common.Background
{
    /// <summary>
    /// Work the app runs without a tap.
    /// </summary>
    public interface IBackgroundTask
    {
    }

    /// <summary>
    /// Work run again each Period; Period is read anew before each wait.
    /// </summary>
    public interface IRecurringBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// Null ends that task's loop on its next check. It is read again on every pass, so a task
        /// can change its own interval or stop itself.
        /// </summary>
        TimeSpan? Period { get; }

        /// <summary>
        /// Only tasks returning true here are started by BackgroundTaskRunner.
        /// </summary>
        bool RunOnForeground { get; }

        Task ExecuteAsync(BackgroundTaskExecutionContext context);
    }

    public class BackgroundTaskExecutionContext
    {
    }

    /// <summary>
    /// Runs the registered recurring tasks that run in the foreground, each on its Period, from
    /// the app's start or resume until it sleeps.
    /// </summary>
    public class BackgroundTaskRunner : IEventHandlerAsync<ApplicationStartedEvent>, IEventHandlerAsync<ApplicationResumeEvent>, IEventHandlerAsync<ApplicationSleepEvent>
    {
        /// <summary>
        /// Static, so all runner instances and the static Stop share one current run.
        /// </summary>
        private static readonly object Lock = new object();
        private static CancellationTokenSource _running;
        private readonly IEnumerable<IBackgroundTask> _tasks;

        public BackgroundTaskRunner(IEnumerable<IBackgroundTask> tasks)
        {
            _tasks = tasks;
        }

        public Task HandleAsync(ApplicationStartedEvent raisedEvent) => Start();

        public Task HandleAsync(ApplicationResumeEvent raisedEvent) => Start();

        public Task HandleAsync(ApplicationSleepEvent raisedEvent)
        {
            Stop();
            return Task.CompletedTask;
        }

        public Task Start()
        {
            // Each Start makes its own source, and its loops capture that token. Cancelling the
            // previous source inside the lock stops the earlier loops, so a resume after start
            // never leaves two loops for one task.
            var running = new CancellationTokenSource();
            lock (Lock)
            {
                _running?.Cancel();
                _running = running;
            }

            foreach (var task in _tasks.OfType<IRecurringBackgroundTask>().Where(x => x.RunOnForeground))
            {
                // Fire-and-forget: Start returns at once and does not observe the loops.
                Task.Run(() => RunAsync(task, running.Token));
            }

            return Task.CompletedTask;
        }

        public static void Stop()
        {
            lock (Lock)
            {
                _running?.Cancel();
                _running = null;
            }
        }

        private static async Task RunAsync(IRecurringBackgroundTask task, CancellationToken token)
        {
            // The wait comes before the work. With a Period of 5 minutes, the first run therefore
            // happens 5 minutes after start or resume, and cancellation during the wait skips the
            // run.
            while (task.Period.HasValue && !token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(task.Period.Value, token);
                    await task.ExecuteAsync(new BackgroundTaskExecutionContext());
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the loop goes on, so one failing run does
                    // not stop later runs.
                    LoggingManager.LogError<BackgroundTaskRunner>($"{task.GetType().Name} failed", e);
                }
            }
        }
    }
}
