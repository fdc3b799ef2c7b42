/*
 * Main starts the SECS/GEM application on `Config/gem.xml` with a `ToolCommand` as its equipment
 * side and homes every load port the E87 manager reports. It then starts communications, connects
 * the host end of the driver and goes online remote, in that order. Next it sends one S1F1 from
 * the host end, waits up to 2000 ms for an answer, prints it and stops communications.
 * `ToolCommand` keeps process programs as `.rcp` files under the application's `Recipes` folder
 * and logs and accepts every job command.
 */
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.RecipeCenter;
using Aitex.Core.Util;
using SecsGem.Core;
using SecsGem.Core.Application;
using SecsGem.Core.Application.E87;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using SecsGem.Hsms.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The tool runtime's part: loads the application, starts the host link, goes online remote and
    /// answers one host S1F1.
    /// </summary>
    public class Program
    {
        public static int Main()
        {
            var application = SecGemApplication.Instance;
            application.EquipmentCommand = new ToolCommand();
            application.Initialize(Path.Combine(AppContext.BaseDirectory, "Config", "gem.xml"), 2);
            foreach (var port in Singleton<E87LoadPortManager>.Instance.GetAll())
            {
                port.OnLPHomed();
            }

            OP.DoOperation(SecsGemKeys.GemCommand, SecsGemKeys.StartModuleComms);
            var driver = application._secsGemEquipment;
            driver.HostConnect();
            OP.DoOperation(SecsGemKeys.GemCommand, SecsGemKeys.SetOnlineRemote);

            var header = new SecsMessageHeader { Stream = 1, Function = 1, ReplyExpected = true, SystemBytes = 1 };
            driver.HostSend(new SecsMessage(header, new ListItem()));
            // A reply is awaited for at most 2000 ms; if none is taken, `reply` is null, which the
            // exit code checks.
            driver.HostMessages.TryTake(out var reply, 2000);
            Console.WriteLine("Host received: " + reply);

            OP.DoOperation(SecsGemKeys.GemCommand, SecsGemKeys.StopModuleComms);
            // Exit code 0 means a reply reached the host end and 1 means none did.
            return reply == null ? 1 : 0;
        }
    }

    /// <summary>
    /// The tool's side of the commands: recipes are the files of the Recipes folder; job commands
    /// are accepted and logged.
    /// </summary>
    public class ToolCommand : IEquipmentCommand
    {
        /// <summary>
        /// Maps a PPID straight to a file path, so "Etch1" becomes
        /// `&lt;base&gt;/Recipes/Etch1.rcp`; the PPID is not checked, so any path characters in it
        /// become part of the path.
        /// </summary>
        private static string RecipeFile(string ppid)
        {
            return Path.Combine(AppContext.BaseDirectory, "Recipes", ppid + ".rcp");
        }

        /// <summary>
        /// Writes the command text to the HSMS log and reports success, so every command routed
        /// through it is accepted.
        /// </summary>
        private static bool Accept(string command)
        {
            HsmsLogMamager.Instance.Info("Tool: " + command);
            return true;
        }

        /// <summary>
        /// Parameters are joined with commas: command "START" with paras {1, "A"} logs "Tool: START
        /// 1,A". A null `paras` would make `string.Join` throw.
        /// </summary>
        public bool ExcuteCommand(string command, object[] paras, out string reason)
        {
            reason = "";
            return Accept(command + " " + string.Join(",", paras));
        }

        public string[] GetSequenceList()
        {
            // The names come from the recipe center, not from `RecipeFile`, so this list and the
            // files that the other members read may not match.
            return RecipeFileManager.Instance.GetSequenceNameList().ToArray();
        }

        public string GetSequenceBody(string ppid)
        {
            // An unknown PPID gives an empty body rather than an exception.
            return File.Exists(RecipeFile(ppid)) ? File.ReadAllText(RecipeFile(ppid)) : "";
        }

        public List<string> GetFormatedSequence(string ppid)
        {
            // Splits on '\n' only and drops empty pieces, so "a\n\nb\n" gives ["a","b"], a missing
            // recipe gives an empty list, and CRLF lines keep their trailing '\r'.
            return GetSequenceBody(ppid).Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public bool deleteSequence(string ppid)
        {
            // Returns false when the recipe file does not exist.
            if (!File.Exists(RecipeFile(ppid)))
                return false;
            File.Delete(RecipeFile(ppid));
            return true;
        }

        public bool UpdateSequence(string ppid, string body)
        {
            // The folder is created first because `WriteAllText` does not create directories; an
            // existing recipe is overwritten, and I/O errors propagate instead of returning false.
            Directory.CreateDirectory(Path.GetDirectoryName(RecipeFile(ppid)));
            File.WriteAllText(RecipeFile(ppid), body);
            return true;
        }

        public void ShowTerminalMessage(string message)
        {
            Accept("terminal " + message);
        }

        public bool CreateProcessJob(string processJobId, string sequenceName, string carrierId, out string reason)
        {
            reason = "";
            return Accept("create process job " + processJobId);
        }

        public void UpdateProcessJobCarrierSlot(string processJobId, string moduleName, List<int> slots)
        {
            // Slots are listed in the log as given, e.g. [1, 2, 25] gives "1,2,25".
            Accept("process job " + processJobId + " slots " + string.Join(",", slots));
        }

        public void CreateControlJob(string controlJobId, string carrierId, List<string> processJobs)
        {
            Accept("create control job " + controlJobId);
        }

        /// <summary>
        /// No module condition is checked: control job creation is always allowed, with an empty
        /// reason.
        /// </summary>
        public bool CheckCreateControlJobCondition(List<string> modules, out string reason)
        {
            reason = "";
            return true;
        }

        public bool StartControlJob(string controlJob)
        {
            return Accept("start " + controlJob);
        }

        public bool StopControlJob(string controlJob)
        {
            return Accept("stop " + controlJob);
        }

        public bool AbortControlJob(string controlJob)
        {
            return Accept("abort " + controlJob);
        }

        public bool PauseControlJob(string controlJob)
        {
            return Accept("pause " + controlJob);
        }

        public bool ResumeControlJob(string controlJob)
        {
            return Accept("resume " + controlJob);
        }

        public bool CheckAuto()
        {
            // Always reports the tool as in auto.
            return true;
        }

        public void UpdateControlJobModule(string controlJobId, string moduleName)
        {
            Accept("control job " + controlJobId + " module " + moduleName);
        }
    }
}
