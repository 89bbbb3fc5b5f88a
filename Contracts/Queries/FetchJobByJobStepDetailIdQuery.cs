/*
 * Fetch-by-id query whose object Id is a step detail id; the parameterless constructor leaves Id
 * unset.
 */
using Common.Queries;

namespace Contracts.Queries
{
    public class FetchJobByJobStepDetailIdQuery : FetchByIdQuery
    {
        public FetchJobByJobStepDetailIdQuery(object id)
        {
            Id = id;
        }
        public FetchJobByJobStepDetailIdQuery() { }
    }
}
