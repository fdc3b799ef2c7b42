// Stand-in for the equipment framework's common types (MECF.Framework.Common): module names,
// framework job states and the FA data services' records.
using System;

namespace MECF.Framework.Common.Equipment
{
    public enum ModuleName
    {
        System,
        E87Service,
        E87LoadportTransferStateMachine,
    }
}

namespace MECF.Framework.Common.Jobs
{
    public enum EnumProcessJobState
    {
        QUEUED,
        SETTING_UP,
        WAITING_FOR_START,
        PROCESSING,
        PROCESS_COMPLETE,
        PROCESS_COMPLETE_NORMAL,
        PAUSING,
        PAUSED,
        STOPPING,
        ABORTING,
    }

    public enum EnumControlJobState
    {
        Executing,
        Completed,
    }
}

namespace MECF.Framework.Common.FAServices.E94s
{
    public class FADefinitions
    {
        public const string E94_CONTROLJOB_SERVICE_NAME = "FA.E94ControlJobs";
        public const string E40_PROCESSJOB_SERVICE_NAME = "FA.E40ProcessJobs";
        public const string OP_SECS_STOP_SERVICE_NAME = "FA.StopControlJob";
        public const string OP_SECS_ABORT_SERVICE_NAME = "FA.AbortControlJob";
        public const string OP_SECS_PAUSE_SERVICE_NAME = "FA.PauseControlJob";
        public const string OP_SECS_RESUME_SERVICE_NAME = "FA.ResumeControlJob";
    }

    public class FAControlJob
    {
        public string ObjectId { get; set; }
        public bool StartMethod { get; set; }
        public string ControlState { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public string CarrierIds { get; set; }
    }
}

namespace MECF.Framework.Common.FAServices.E40s
{
    public class FAProcessJob
    {
        public string ObjectId { get; set; }
        public string CarrierId { get; set; }
        public string RecID { get; set; }
        public string ProcessState { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
    }
}

namespace MECF.Framework.RT.EquipmentLibrary.Properties
{
    /// <summary>
    /// Message keys of the equipment library's resources.
    /// </summary>
    public class Resources
    {
        public static string S7F { get { return "S{0}F{1}"; } }
        public static string S7F3 { get { return "S7F3"; } }
        public static string S7F5 { get { return "S7F5"; } }
        public static string S7F17 { get { return "S7F17"; } }
        public static string S7F19 { get { return "S7F19"; } }
        public static string S7F25 { get { return "S7F25"; } }
    }
}
