/*
 * Process job states numbered from 0, from QUEUED at 0 through ABORTING at 9.
 */
namespace SecsGem.Core.Application.E40.Model
{
    public enum E40ProcessJobState
    {
        QUEUED,
        SETTING_UP,
        WAITING_FOR_START,
        PROCESSING,
        PROCESS_COMPLETE,
        Reserved,
        PAUSING,
        PAUSED,
        STOPPING,
        ABORTING
    }
}
