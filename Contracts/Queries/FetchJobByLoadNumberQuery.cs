/*
 * Query carrying a load number string that identifies a job.
 */
namespace Contracts.Queries
{
    public class FetchJobByLoadNumberQuery
    {
        public string LoadNumber { get; set; }
    }
}
