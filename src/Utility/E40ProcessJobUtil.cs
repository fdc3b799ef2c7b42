/*
 * Converts the framework's process-job states into E40 terms: the E40 state to report and, for
 * states that warrant it, the milestone event.
 */
using MECF.Framework.Common.Jobs;
using SecsGem.Core.Application.E40.Model;

namespace SecsGem.Core.Application.Utility
{
    public class E40ProcessJobUtil
    {
        /// <summary>
        /// Each listed state maps to the E40 state of the same name. Any other value, including
        /// PROCESS_COMPLETE_NORMAL, gives Reserved.
        /// </summary>
        public static E40ProcessJobState SwitchProcessJobState(EnumProcessJobState state) => state switch
        {
            EnumProcessJobState.PAUSED => E40ProcessJobState.PAUSED,
            EnumProcessJobState.WAITING_FOR_START => E40ProcessJobState.WAITING_FOR_START,
            EnumProcessJobState.ABORTING => E40ProcessJobState.ABORTING,
            EnumProcessJobState.PROCESSING => E40ProcessJobState.PROCESSING,
            EnumProcessJobState.QUEUED => E40ProcessJobState.QUEUED,
            EnumProcessJobState.SETTING_UP => E40ProcessJobState.SETTING_UP,
            EnumProcessJobState.PROCESS_COMPLETE => E40ProcessJobState.PROCESS_COMPLETE,
            EnumProcessJobState.PAUSING => E40ProcessJobState.PAUSING,
            EnumProcessJobState.STOPPING => E40ProcessJobState.STOPPING,
            _ => E40ProcessJobState.Reserved,
        };

        /// <summary>
        /// True only for states that have a milestone event.
        /// </summary>
        public static bool CheckNotifyMilestone(EnumProcessJobState state) => state
            is EnumProcessJobState.PROCESSING
            or EnumProcessJobState.SETTING_UP
            or EnumProcessJobState.WAITING_FOR_START
            or EnumProcessJobState.PROCESS_COMPLETE
            or EnumProcessJobState.PROCESS_COMPLETE_NORMAL;

        /// <summary>
        /// The five states mapped here are exactly those for which CheckNotifyMilestone is true.
        /// Any other state falls to the JobSetUp default, so calling CheckNotifyMilestone first
        /// keeps an unrelated state from being reported as set-up.
        /// </summary>
        public static E40ProcessJobMilestone SwitchE40ProcessJobMileStone(EnumProcessJobState state) => state switch
        {
            EnumProcessJobState.SETTING_UP => E40ProcessJobMilestone.JobSetUp,
            EnumProcessJobState.WAITING_FOR_START => E40ProcessJobMilestone.JobWaitingForStart,
            EnumProcessJobState.PROCESSING => E40ProcessJobMilestone.JobProcessing,
            EnumProcessJobState.PROCESS_COMPLETE => E40ProcessJobMilestone.JobProcessingComplete,
            EnumProcessJobState.PROCESS_COMPLETE_NORMAL => E40ProcessJobMilestone.JobComplete,
            _ => E40ProcessJobMilestone.JobSetUp,
        };
    }
}
