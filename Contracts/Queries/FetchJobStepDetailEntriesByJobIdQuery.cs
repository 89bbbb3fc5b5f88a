/*
 * Query whose inherited Id holds a job id, set either in the constructor or afterwards.
 */
using Common.Data;

namespace Contracts.Queries
{
    public class FetchJobStepDetailEntriesByJobIdQuery : IdentityModel<string>
    {
        public FetchJobStepDetailEntriesByJobIdQuery() { }

        public FetchJobStepDetailEntriesByJobIdQuery(string id)
        {
            this.Id = id;
        }
    }
}
