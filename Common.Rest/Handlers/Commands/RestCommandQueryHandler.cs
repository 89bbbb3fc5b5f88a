/*
 * Answers queries over stored REST commands: a filtered, paged list ordered by creation time, and
 * a single entry looked up by id. Each filter is applied only when its query value is set.
 */
using Common.Collections;
using Common.Contracts.Commands;
using Common.Queries;
using Common;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class RestCommandQueryHandler : IQueryHandlerAsync<RestCommandQuery, Paged<RestCommandModel>>, IQueryHandlerAsync<FetchByIdQuery, RestCommandModel>
    {
        private readonly IRepository<RestCommandModel> _repository;

        public RestCommandQueryHandler(IRepository<RestCommandModel> repository)
        {
            _repository = repository;
        }

        public async Task<Paged<RestCommandModel>> HandleAsync(RestCommandQuery query)
        {
            var q = await _repository.AsQueryableAsync();

            if (!string.IsNullOrWhiteSpace(query.CommandType))
            {
                // Substring match on the stored type name, which RestCommandHandler writes as the
                // assembly-qualified name, so a bare class name also matches.
                q = q.Where(x => x.CommandType.Contains(query.CommandType));
            }

            if (query.CreatedAfter != null && query.CreatedAfter.HasValue)
            {
                // Both date bounds are inclusive.
                q = q.Where(x => x.CreatedOn >= query.CreatedAfter);
            }

            if (query.CreatedBefore != null && query.CreatedBefore.HasValue)
            {
                q = q.Where(x => x.CreatedOn <= query.CreatedBefore.Value);
            }

            if (query.Dispatched != null && query.Dispatched.HasValue)
            {
                // True keeps entries that have a DispatchedOn value, false keeps those without
                // one.
                q = q.Where(x => x.DispatchedOn.HasValue == query.Dispatched);
            }

            if (query.HasErrors != null && query.HasErrors.HasValue)
            {
                if (query.HasErrors.Value == true)
                {
                    q = q.Where(x => !string.IsNullOrWhiteSpace(x.Error));
                }
                else
                {
                    // Null, empty and whitespace-only Error values all count as no error.
                    q = q.Where(x => string.IsNullOrWhiteSpace(x.Error));
                }
            }

            // Sorting before AsPaged gives the pages a fixed order by CreatedOn.
            q = q.OrderBy(x => x.CreatedOn);

            return q.AsPaged(query);
        }

        public Task<RestCommandModel> HandleAsync(FetchByIdQuery query)
        {
            return _repository.GetByIdentifierAsync(query);
        }
    }
}
