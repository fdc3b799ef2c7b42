/*
 * Process job milestones numbered from 1, so JobWaitingForStart equals 5.
 */
namespace SecsGem.Core.Application.E40.Model
{
    public enum E40ProcessJobMilestone
    {
        JobSetUp = 1,
        JobProcessing,
        JobProcessingComplete,
        JobComplete,
        JobWaitingForStart,
    }
}
