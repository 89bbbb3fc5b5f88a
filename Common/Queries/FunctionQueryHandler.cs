/*
 * Base for query handlers that get a function dispatcher through their constructor and reach it
 * via Functions.
 */
using Common.Commands;

namespace Common.Queries
{
    public abstract class FunctionQueryHandler<TQuery, TResult> : IQueryHandler<TQuery, TResult>
    {
        protected IFunctionDispatcher Functions;
        public abstract TResult Handle(TQuery query);


        protected FunctionQueryHandler(IFunctionDispatcher functions) => Functions = functions;
    }
}
