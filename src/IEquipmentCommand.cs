/*
 * Contract for driving equipment. It covers named commands with arguments, sequence storage keyed
 * by ppid, and terminal messages. It also covers creating process jobs and creating and
 * controlling control jobs. Most bool members report success, and several add an out reason
 * string.
 */
namespace SecsGem.Core.Application
{
    public interface IEquipmentCommand
    {
        bool ExcuteCommand(string command, object[] paras, out string reason);
        string[] GetSequenceList();
        string GetSequenceBody(string ppid);
        System.Collections.Generic.List<string> GetFormatedSequence(string ppid);
        bool deleteSequence(string ppid);
        bool UpdateSequence(string ppid, string body);
        void ShowTerminalMessage(string message);
        bool CreateProcessJob(string processJobId, string sequenceName, string carrierId, out string reason);
        void UpdateProcessJobCarrierSlot(string processJobId, string moduleName, System.Collections.Generic.List<int> slots);
        /// <summary>
        /// Returns void, so unlike CreateProcessJob it gives no success flag or reason.
        /// CheckCreateControlJobCondition is the separate bool check that does.
        /// </summary>
        void CreateControlJob(string controlJobId, string carrierId, System.Collections.Generic.List<string> processJobs);
        bool CheckCreateControlJobCondition(System.Collections.Generic.List<string> modules, out string reason);
        bool StartControlJob(string controlJob);
        bool StopControlJob(string controlJob);
        bool AbortControlJob(string controlJob);
        bool PauseControlJob(string controlJob);
        bool ResumeControlJob(string controlJob);
        bool CheckAuto();
        void UpdateControlJobModule(string controlJobId, string moduleName);
    }
}
