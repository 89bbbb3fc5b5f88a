/*
 * Two singleton timer wrappers that repeatedly dispatch the payload of a SyncContinuouslyCommand
 * through the command dispatcher given at Start. Each owns a TickSafeTimer whose tick calls Sync.
 * Start(command, dispatcher) stores both and arms the timer with the command's StartIn delay and
 * Interval period. Until a command is stored, Start does nothing and each tick completes at once.
 * RestCommandSyncTimer dispatches command.Commands, while ContinuousSync dispatches command.Data.
 */
namespace Common.Handlers.Sync
{
    using Common.Commands;
    using Contracts.Commands;
    using Contracts.Sync;
    using Threading;
    using System;
    using System.Threading.Tasks;

    class RestCommandSyncTimer : IDisposable
    {
        TickSafeTimer _timer;
        ICommandDispatcher _commandDispatcher;
        SyncContinuouslyCommand _command;

        public static RestCommandSyncTimer Instance { get; }
        /// <summary>
        /// Instance is assigned in the static constructor, so Enabled reads true as soon as the
        /// type is used.
        /// </summary>
        public static bool Enabled => Instance != null;

        static RestCommandSyncTimer()
        {
            Instance = new RestCommandSyncTimer();
        }

        private RestCommandSyncTimer()
        {
            _timer = new TickSafeTimer(() => Sync(), null);
        }

        public bool IsRunning => _timer.IsTicking;

        public void Start(SyncContinuouslyCommand command, ICommandDispatcher commandDispatcher)
        {
            _commandDispatcher = commandDispatcher;
            _command = command;

            Start();
        }

        public void Start()
        {
            // The timer is armed only once a command has been stored; calling this overload again
            // re-arms it with the same StartIn and Interval.
            if (_command != null)
                _timer.Change(_command.StartIn, _command.Interval);
        }

        private Task Sync()
        {
            // If no dispatcher was given, the null-conditional yields a null task instead of
            // dispatching anything.
            if (_command != null)
                return _commandDispatcher?.DispatchAsync(_command.Commands);

            return Task.CompletedTask;
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }

    class ContinuousSync : IDisposable
    {
        TickSafeTimer _timer;
        ICommandDispatcher _dispatcher;
        SyncContinuouslyCommand _command;

        public static ContinuousSync Instance { get; }
        /// <summary>
        /// Instance is set in the static constructor, so this is true whenever the type has been
        /// initialized.
        /// </summary>
        public static bool Enabled => Instance != null;

        static ContinuousSync()
        {
            Instance = new ContinuousSync();
        }

        private ContinuousSync()
        {
            _timer = new TickSafeTimer(() => Sync(), null);
        }

        public bool IsRunning => _timer.IsTicking;

        public void Start(SyncContinuouslyCommand command, ICommandDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _command = command;

            Start();
        }

        public void Start()
        {
            // This does nothing until Start(command, dispatcher) has stored a command; later calls
            // re-apply the stored StartIn and Interval.
            if (_command != null)
                _timer.Change(_command.StartIn, _command.Interval);
        }

        private Task Sync()
        {
            // This sends command.Data, where RestCommandSyncTimer sends command.Commands; a
            // missing dispatcher yields a null task.
            if (_command != null)
                return _dispatcher?.DispatchAsync(_command.Data);

            return Task.CompletedTask;
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
