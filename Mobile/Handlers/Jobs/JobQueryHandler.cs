/*
 * Serves job reads from the local job repository: a paged job list and lookups by id. The list
 * skips jobs flagged Deleted, orders by PackDate ascending and applies the paging carried in the
 * query. The untyped id query is converted with For<JobModel>() and answered by the typed
 * overload.
 */
using Common;
using Common.Collections;
using Common.Handlers;
using Common.Queries;
using Contracts.Queries;
using Contracts.Models.Mobile;
using System;
using System.Linq;
using System.Threading.Tasks;
using Contracts.Events;

namespace Mobile.Handlers.Jobs
{
    public class JobQueryHandler : IQueryHandlerAsync<JobListQuery, Paged<JobModel>>,
                                 IQueryHandlerAsync<FetchByIdQueryFor<JobModel>, JobModel>,
                                 IQueryHandlerAsync<FetchByIdQuery, JobModel>
    {
        private readonly IRepository<JobModel> _repository;
        public JobQueryHandler(IRepository<JobModel> repository)
        {
            _repository = repository;
        }
        public async Task<Paged<JobModel>> HandleAsync(JobListQuery query)
        {
            // The repository's queryable is awaited first. Sorting comes before paging, so page
            // boundaries follow pack date order.
            return (await _repository.AsQueryableAsync()).Where(x => !x.Deleted)
                                                         .OrderBy(x => x.PackDate)
                                                         .AsPaged(query);
        }

        public Task<JobModel> HandleAsync(FetchByIdQueryFor<JobModel> query)
        {
            return _repository.GetByIdAsync(query);
        }

        public Task<JobModel> HandleAsync(FetchByIdQuery query)
        {
            return HandleAsync(query.For<JobModel>());
        }
    }
}
