// ReSharper disable once CheckNamespace

namespace Contracts.Interfaces
{
    /// <summary>
    /// Command form of a job step: the step's members, sent as an update.
    /// </summary>
    public interface IUpdateJobStepDetailCommand : IJobStepDetail
    {
    }
}
