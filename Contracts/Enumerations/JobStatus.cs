/*
 * Job lifecycle states; New is 0 and the rest count up in declared order.
 */
namespace Contracts.Enumerations
{
    public enum JobStatus
    {
        New,
        Accepted,
        InProgress,
        Completed,
        Rejected,
        Cancelled,
        Submitted
    }
}
