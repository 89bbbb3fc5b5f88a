/*
 * Container weight update contract whose flag and weight may both be null.
 */
namespace Contracts.Interfaces {
    public interface IUpdateJobStepDetailContainerWeight : IJobStepDetail {
        bool? IncludesContainerWeight {
            get;
            set;
        }
        decimal? WeightExcludingContainer {
            get;
            set;
        }
    }
}
