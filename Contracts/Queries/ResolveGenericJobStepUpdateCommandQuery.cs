/*
 * Adds no members; only its own type distinguishes it from the base query.
 */
namespace Contracts.Queries
{
    public class ResolveGenericJobStepUpdateCommandQuery : ResolveJobStepUpdateCommandTypeQuery { }
}
