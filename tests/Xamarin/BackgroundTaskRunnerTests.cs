using System;
using System.Threading.Tasks;
using Common.Background;
using Xunit;

namespace Tests.Xamarin
{
    public class BackgroundTaskRunnerTests
    {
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

            public Task ExecuteAsync(BackgroundTaskExecutionContext context)
            {
                Runs++;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task The_runner_runs_each_task_when_its_period_is_due_and_stops_on_sleep()
        {
            var due = new CountingTask(TimeSpan.FromMilliseconds(50));
            var notDue = new CountingTask(TimeSpan.FromMinutes(10));
            var backgroundOnly = new CountingTask(TimeSpan.FromMilliseconds(50), runOnForeground: false);

            await new BackgroundTaskRunner(new IBackgroundTask[] { due, notDue, backgroundOnly }).Start();
            await Task.Delay(400);
            due.Period = TimeSpan.FromMinutes(10);
            await Task.Delay(100);
            var runs = due.Runs;
            BackgroundTaskRunner.Stop();

            Assert.InRange(runs, 2, 10);
            Assert.Equal(0, notDue.Runs);
            Assert.Equal(0, backgroundOnly.Runs);
            await Task.Delay(200);
            Assert.Equal(runs, due.Runs);
        }
    }
}
