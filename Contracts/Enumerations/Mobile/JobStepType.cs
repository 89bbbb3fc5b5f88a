/*
 * Kinds of job step, numbered from 0 in declared order, so inserting a member in the middle shifts
 * the numeric value of every member after it.
 */
namespace Contracts.Enumerations.Mobile
{
    public enum JobStepType
    {
        EnRouteToEmptyDepot,
        ArrivedAtEmptyDepot,
        EnRouteToPackDepot,
        ArrivedAtPackDepot,
        EnRouteToNextPackDepot,
        ArrivedAtNextPackDepot,
        EnRouteToWeighbridge,
        ArrivedAtWeighbridge,
        EnRouteToTerminal,
        ArrivedAtTerminal,
        ContainerOffloaded,
        ContainerCapture,
        WeightCapture,
        LoadSeal,
        BeginPackingContainer,
        ContainerSealLocked
    }
}
