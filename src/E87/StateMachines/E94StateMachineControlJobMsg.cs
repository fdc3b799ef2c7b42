/*
 * Control job state machine messages, counting from Create at 0, so StartJob is 7 and Queue is 13.
 */
namespace SecsGem.Core.Application.E87.StateMachines
{
    public enum E94StateMachineControlJobMsg
    {
        Create = 0,
        CancelJob,
        AbortJob,
        StopJob,
        Home,
        Select,
        DeSelect,
        StartJob,
        WaitingForStart,
        JobComplete,
        PauseJob,
        ResumeJob,
        Delete,
        Queue,
    }
}
