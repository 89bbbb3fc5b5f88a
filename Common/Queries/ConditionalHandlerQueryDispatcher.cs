/*
 * Routes each query either to a wrapped dispatcher or straight to a handler built from an open
 * generic handler type, depending on an async callback given the query and the result type. When
 * the callback returns true, the handler type is closed over the query and result types and
 * resolved through DependencyResolver. That path bypasses the wrapped dispatcher and whatever it
 * does, such as preparing queries or raising events.
 */
using System;
using System.Threading.Tasks;
using Common.Threading.Tasks;

namespace Common.Queries
{
    public class ConditionalHandlerQueryDispatcher : IQueryDispatcher
    {
        private readonly IQueryDispatcher _actualQueryDispatcher;
        private readonly Func<object, Type, Task<bool>> _conditionCallBack;
        /// <summary>
        /// Must be an open generic type with exactly two type parameters, or MakeGenericType throws
        /// at dispatch time.
        /// </summary>
        private readonly Type _queryHandlerType;

        public ConditionalHandlerQueryDispatcher(IQueryDispatcher actualQueryDispatcher, Type queryHandlerType, Func<object, Type, Task<bool>> conditionCallBack)
        {
            _actualQueryDispatcher = actualQueryDispatcher;
            _conditionCallBack = conditionCallBack;
            _queryHandlerType = queryHandlerType;
        }

        private Task<bool> ConditionMet<TQ, TR>(TQ query)
        {
            return _conditionCallBack(query, typeof(TR));
        }
        
        public TResult Dispatch<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            // The sync path blocks on the async callback.
            var conditionMet = AsyncHelper.RunSynchronously(() => ConditionMet<TQuery, TResult>(query));
            if (!conditionMet)
            {
                return _actualQueryDispatcher.Dispatch<TQuery, TResult>(query);
            }
            
            Type genericHandlerType = _queryHandlerType.MakeGenericType(typeof(TQuery), typeof(TResult));

            var handler =(IQueryHandler<TQuery, TResult>) DependencyResolver.GetService(genericHandlerType);
            
            return handler.Handle(query);
        }

        public async Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            bool conditionMet = await ConditionMet<TQuery, TResult>(query);
        
            if (!conditionMet)
            {
                return await _actualQueryDispatcher.DispatchAsync<TQuery, TResult>(query);
            }
            
            Type genericHandlerType = _queryHandlerType.MakeGenericType(typeof(TQuery), typeof(TResult));

            var handler = (IQueryHandlerAsync<TQuery, TResult>) DependencyResolver.GetService(genericHandlerType);

            return await handler.HandleAsync(query);
        }
    }
    
}
