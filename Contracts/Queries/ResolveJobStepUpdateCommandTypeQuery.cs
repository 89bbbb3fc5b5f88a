/*
 * Carries a step id and a command as raw JSON text. The two-argument constructor sets both, and
 * the empty constructor leaves both null.
 */
namespace Contracts.Queries
{
    public class ResolveJobStepUpdateCommandTypeQuery
    {
        public ResolveJobStepUpdateCommandTypeQuery() { }

        public ResolveJobStepUpdateCommandTypeQuery(string id, string commandJson)
        {
            this.CommandJson = commandJson;
            this.Id = id;
        }

        public string CommandJson { get; set; }

        public string Id { get; set; }
    }
}
