/*
 * Control job machine states 0 to 5, with the same values as E94ControlJobState, plus NoState at
 * 99.
 */
namespace SecsGem.Core.Application.E87.StateMachines
{
    public enum E94StateMachineControlJobState
    {
        NoState = 99,
        Queued = 0,
        Seleced= 1,
        WaitingForStart = 2,
        Executing = 3,
        Paused = 4,
        Completed = 5,
    }
}
