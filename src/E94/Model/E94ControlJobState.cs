/*
 * Control job states counting from Queued at 0 to Completed at 5.
 */
namespace SecsGem.Core.Application.E94.Model
{
    public enum E94ControlJobState
    {
        Queued = 0,
        Seleced,
        WaitingForStart,
        Executing,
        Paused,
        Completed,
    }
}
