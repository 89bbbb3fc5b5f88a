/*
 * Routes each command to one of two wrapped dispatchers by evaluating a caller-supplied
 * asynchronous predicate on the command: true selects the first dispatcher, false the second. The
 * synchronous overloads block on the predicate through AsyncHelper, while the asynchronous ones
 * await it, and the chosen dispatcher's response is returned unchanged.
 */
namespace Common.Commands
{
    using Common.Threading.Tasks;
    using System;
    using System.Threading.Tasks;
    /// <summary>
    /// Conditional command dispatcher.  Dispatches commands based on condition TRUE and FALSE 
    /// dispatchers.
    /// </summary>
    public class ConditionalCommandDispatcher : ICommandDispatcher
    {
        private readonly ICommandDispatcher _falseDispatcher;
        private readonly ICommandDispatcher _trueDispatcher;
        /// <summary>
        /// Receives the command as object and decides the branch; it runs once per dispatch, before
        /// either dispatcher is called.
        /// </summary>
        private readonly Func<object, Task<bool>> _conditionCallBack;

        public ConditionalCommandDispatcher(
            Func<object, Task<bool>> conditionCallBack,
            ICommandDispatcher trueDispatcher,
            ICommandDispatcher falseDispatcher)
        {
            this._conditionCallBack = conditionCallBack;
            this._trueDispatcher = trueDispatcher;
            this._falseDispatcher = falseDispatcher;
        }

        private Task<bool> ConditionMet<TCommand>(TCommand command)
        {
            return this._conditionCallBack.Invoke(command);
        }

        public ICommandResponse Dispatch<T>(T command)
        {
            // The predicate returns a task, so the synchronous path blocks on it before choosing a
            // dispatcher.
            if (AsyncHelper.RunSynchronously(() => this.ConditionMet(command)))
            {
                return this._trueDispatcher.Dispatch(command);
            }

            return this._falseDispatcher.Dispatch(command);
        }

        public async Task<ICommandResponse> DispatchAsync<T>(T command)
        {
            // The predicate is awaited before either dispatcher is touched, so only one of them
            // ever sees the command.
            if (await this.ConditionMet(command))
            {
                return await this._trueDispatcher.DispatchAsync(command);
            }

            return await this._falseDispatcher.DispatchAsync(command);
        }

        /// <summary>
        /// Type arguments pass through unchanged to whichever dispatcher is chosen.
        /// </summary>
        public ICommandResponse<TResponse> Dispatch<T, TResponse>(T command)
        {
            if (AsyncHelper.RunSynchronously(() => this.ConditionMet(command)))
            {
                return this._trueDispatcher.Dispatch<T, TResponse>(command);
            }

            return this._falseDispatcher.Dispatch<T, TResponse>(command);
        }

        public async Task<ICommandResponse<TResponse>> DispatchAsync<T, TResponse>(T command)
        {
            if (await this.ConditionMet(command))
            {
                return await this._trueDispatcher.DispatchAsync<T, TResponse>(command);
            }

            return await this._falseDispatcher.DispatchAsync<T, TResponse>(command);
        }
    }
}
