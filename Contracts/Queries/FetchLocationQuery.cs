/*
 * Query with no parameters; an instance carries nothing beyond its type.
 */
using Common.Queries;

namespace Contracts.Queries
{
    public class FetchLocationQuery
    {
    }
}
