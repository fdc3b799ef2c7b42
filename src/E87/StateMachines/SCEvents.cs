/*
 * Holds the event names reported when an E94 control job changes state, as string constants.
 */
namespace SecsGem.Core.Application.E87.StateMachines
{
    /// <summary>
    /// Event names of the E94 control job state changes.
    /// </summary>
    public class SCEvents
    {
        public const string CONTROLJOB_SEND = "ControlJobSend";
        /// <summary>
        /// Constant names and values differ (for example, CONTROLJOB_SELECT is
        /// "ControlJobSelected"), so code matching on event text must use the values.
        /// </summary>
        public const string CONTROLJOB_SELECT = "ControlJobSelected";
        public const string CONTROLJOB_EXECUTE = "ControlJobExecuting";
        public const string CONTROLJOB_WAITING = "ControlJobWaitingForStart";
        public const string CONTROLJOB_PAUSE = "ControlJobPaused";
        public const string CONTROLJOB_COMPLETE = "ControlJobCompleted";
        public const string CONTROLJOB_ABORT = "ControlJobAborted";
        public const string CONTROLJOB_MAP = "ControlJobMap";
    }
}
