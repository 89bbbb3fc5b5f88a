/*
 * Adapts a typed delegate to the untyped part-mapper interface.
 */
using System;
using System.Threading.Tasks;

namespace Common.Services
{
    public class DelegatedRestOperationPartMapper<T> : IRestOperationPartMapper
    {
        readonly Func<T, RestOperationPart> _delegate;

        public DelegatedRestOperationPartMapper(Func<T, RestOperationPart> @delegate)
        {
            _delegate = @delegate;
        }

        public RestOperationPart GetOperationPart(object item)
        {
            // The item is cast to T, so an item of any other type throws InvalidCastException.
            return _delegate((T)item);
        }

        public Task<RestOperationPart> GetOperationPartAsync(object item)
        {
            // The delegate runs synchronously; its result is wrapped in an already completed task.
            return Task.FromResult(_delegate((T)item));
        }
    }
}
