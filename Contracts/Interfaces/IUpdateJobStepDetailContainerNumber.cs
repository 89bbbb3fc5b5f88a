namespace Contracts.Interfaces {
    /// <summary>
    /// Holds a container number for a single job step 'detail'.
    /// </summary>
    public interface IUpdateJobStepDetailContainerNumber : IJobStepDetail {
        /// <summary>
        /// Same members as the read-side container number contract, but declared separately for
        /// updates.
        /// </summary>
        string ConfirmContainerNumber { get; set; }
        string ContainerNumber { get; set; }
    }
}
