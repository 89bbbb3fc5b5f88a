/*
 * Query whose only data is the inherited Id, used as a job id.
 */
using Common.Data;
using Common.Queries;

namespace Contracts.Queries
{
    public class FetchAuditTrailByJobIdQuery : IdentityModel<string>
    {
    }
}
