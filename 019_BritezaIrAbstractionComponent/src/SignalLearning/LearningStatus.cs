/*
 * Learning states with explicit values; Failed is zero, so a default status reads as failure.
 */
namespace Briteza.IrAbstractionComponent.SignalLearning
{
    internal enum LearningStatus
    {
        Failed = 0,
        Success = 1,
        Learning = 2,
        ReadyForButtonPress = 3,
        ReadyForButtonRelease = 4,
        ReadyForSignalRetrieval = 5,
    }
}
