/*
 * Chooses between two dispatchers per query using an async callback that receives the query and
 * the expected result type. The query is prepared first, so the callback and the chosen dispatcher
 * see a non-null query and, for a plain FetchByIdQuery, its FetchByIdQueryFor of the result type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Common.Threading.Tasks;

namespace Common.Queries
{
    public class ConditionalQueryDispatcher : IQueryDispatcher
    {
        private readonly IQueryDispatcher _falseDispatcher;
        private readonly IQueryDispatcher _trueDispatcher;
        /// <summary>
        /// Called with the prepared query and typeof(TResult); true picks the first dispatcher
        /// passed to the constructor.
        /// </summary>
        private readonly Func<object, Type, Task<bool>> _conditionCallBack;

        public ConditionalQueryDispatcher(Func<object, Type, Task<bool>> conditionCallBack, IQueryDispatcher trueDispatcher, IQueryDispatcher falseDispatcher)
        {
            _conditionCallBack = conditionCallBack;
            _trueDispatcher = trueDispatcher;
            _falseDispatcher = falseDispatcher;
        }

        private Task<bool> ConditionMet<TQ, TR>(TQ query)
        {
            return _conditionCallBack(query, typeof(TR));
        }
        

        public TResult Dispatch<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            query = DependencyResolverQueryDispatcher.PrepareQuery<TQuery, TResult>(query);

            // The sync path blocks on the callback through AsyncHelper; the async path awaits it.
            if (AsyncHelper.RunSynchronously(() => ConditionMet<TQuery, TResult>(query)))
            {
                return _trueDispatcher.Dispatch<TQuery, TResult>(query);
            }
            
            return _falseDispatcher.Dispatch<TQuery, TResult>(query);
        }

        public async Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            query = DependencyResolverQueryDispatcher.PrepareQuery<TQuery, TResult>(query);

            if (await ConditionMet<TQuery, TResult>(query))
            {
                return await _trueDispatcher.DispatchAsync<TQuery, TResult>(query);
            }

            return await _falseDispatcher.DispatchAsync<TQuery, TResult>(query);
        }
    }
}
