using Aitex.Core.RT.OperationCenter;
using SecsGem.Core.Application.E87;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using SecsGem.Hsms.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// The tool runtime's part for the tests: the application is a process-wide singleton, so it is
    /// initialised once, with a copy of Config/gem.xml, the test equipment command and two homed
    /// ports, and the host side of the driver is connected.
    /// </summary>
    public static class TestHost
    {
        private static readonly Lazy<SecsGemEquipment> s_driver = new Lazy<SecsGemEquipment>(Start);

        public static TestEquipmentCommand Command { get; } = new TestEquipmentCommand();

        public static string GemPath { get; private set; }

        public static SecGemApplication App
        {
            get { return SecGemApplication.Instance; }
        }

        public static SecsGemEquipment Driver
        {
            get { return s_driver.Value; }
        }

        private static SecsGemEquipment Start()
        {
            GemPath = Path.Combine(Path.GetTempPath(), "gem-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Config", "gem.xml"), GemPath);
            App.EquipmentCommand = Command;
            App.Initialize(GemPath, 2);
            foreach (var port in E87LoadPortManager.Instance.GetAll())
                port.OnLPHomed();
            OP.DoOperation(SecsGemKeys.GemCommand, SecsGemKeys.StartModuleComms);
            App._secsGemEquipment.HostConnect();
            return App._secsGemEquipment;
        }

        /// <summary>
        /// Starts the link if it was stopped, lets the host select it, puts the application
        /// ONLINE_REMOTE and drops what the host side has not read yet.
        /// </summary>
        public static void OnlineRemote()
        {
            if (!Driver.IsRunning)
                Gem(SecsGemKeys.StartModuleComms);
            Driver.HostConnect();
            Gem(SecsGemKeys.SetOnlineRemote);
            Drain();
        }

        public static void Gem(string command)
        {
            _ = Driver;
            OP.DoOperation(SecsGemKeys.GemCommand, command);
        }

        public static void Drain()
        {
            while (Driver.HostMessages.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Sends a host primary message (W bit set) and returns the application's result.
        /// </summary>
        public static bool Send(byte stream, byte function, Item data)
        {
            var header = new SecsMessageHeader { Stream = stream, Function = function, ReplyExpected = true, SystemBytes = 7 };
            return Driver.HostSend(new SecsMessage(header, data));
        }

        /// <summary>
        /// The next message the equipment sent to the host, or null after the timeout.
        /// </summary>
        public static SecsMessage Receive(int timeoutMs = 2000)
        {
            Driver.HostMessages.TryTake(out var message, timeoutMs);
            return message;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The S16F11 process job spec after DATAID: PRJOBID, MF, one carrier with its slots,
        /// recipe (method 1, no variables), auto start, no pause events.
        /// </summary>
        public static Item[] ProcessJobSpec(string jobId, string carrierId, string recipe, int mf, params int[] slots)
        {
            var slotList = new ListItem();
            foreach (var slot in slots)
                slotList.AddItem(new ByteItem((byte)slot));
            return new Item[]
            {
                A(jobId), new ByteItem((byte)mf), new ListItem(new ListItem(A(carrierId), slotList)),
                new ListItem(new ByteItem(1), A(recipe), new ListItem()), new BooleanItem(true), new ListItem(),
            };
        }

        /// <summary>
        /// Creates a process job through a host S16F11 with MF 13 and a recipe whose file is in
        /// the Recipes folder; returns the S16F12.
        /// </summary>
        public static SecsMessage CreateProcessJob(string jobId, string carrierId, params int[] slots)
        {
            string recipes = Path.Combine(AppContext.BaseDirectory, "Recipes");
            Directory.CreateDirectory(recipes);
            File.WriteAllText(Path.Combine(recipes, "Recipe1.rcp"), "step");
            var body = new ListItem(new UIntItem(1));
            foreach (var item in ProcessJobSpec(jobId, carrierId, "Recipe1", 13, slots))
                body.AddItem(item);
            Send(16, 11, body);
            return Receive();
        }

        public static Item A(string text)
        {
            return new StringItem(DataFormat.ASCII, text, System.Text.Encoding.ASCII);
        }
    }

    /// <summary>
    /// The runtime's equipment command for the tests: records every call and answers what the test
    /// sets.
    /// </summary>
    public class TestEquipmentCommand : IEquipmentCommand
    {
        public List<string> Calls { get; } = new List<string>();
        public bool Result { get; set; } = true;
        public string Reason { get; set; } = "";
        public bool Auto { get; set; } = true;
        public Dictionary<string, string> Sequences { get; } = new Dictionary<string, string>();

        private bool Record(string call)
        {
            lock (Calls)
                Calls.Add(call);
            return Result;
        }

        public bool ExcuteCommand(string command, object[] paras, out string reason)
        {
            reason = Reason;
            return Record("ExcuteCommand " + command + " " + string.Join(",", Array.ConvertAll(paras, p => p is string[] values ? "[" + string.Join(",", values) + "]" : p?.ToString())));
        }

        public string[] GetSequenceList()
        {
            return new List<string>(Sequences.Keys).ToArray();
        }

        public string GetSequenceBody(string ppid)
        {
            return Sequences.TryGetValue(ppid, out var body) ? body : null;
        }

        public List<string> GetFormatedSequence(string ppid)
        {
            return new List<string>(GetSequenceBody(ppid)?.Split('\n') ?? new string[0]);
        }

        public bool deleteSequence(string ppid)
        {
            return Record("deleteSequence " + ppid) && Sequences.Remove(ppid);
        }

        public bool UpdateSequence(string ppid, string body)
        {
            if (Record("UpdateSequence " + ppid))
                Sequences[ppid] = body;
            return Result;
        }

        public void ShowTerminalMessage(string message)
        {
            Record("ShowTerminalMessage " + message);
        }

        public bool CreateProcessJob(string processJobId, string sequenceName, string carrierId, out string reason)
        {
            reason = Reason;
            return Record("CreateProcessJob " + processJobId + " " + sequenceName + " " + carrierId);
        }

        public void UpdateProcessJobCarrierSlot(string processJobId, string moduleName, List<int> slots)
        {
            Record("UpdateProcessJobCarrierSlot " + processJobId + " " + moduleName + " " + string.Join(",", slots));
        }

        public void CreateControlJob(string controlJobId, string carrierId, List<string> processJobs)
        {
            Record("CreateControlJob " + controlJobId + " " + carrierId + " " + string.Join(",", processJobs));
        }

        public bool CheckCreateControlJobCondition(List<string> modules, out string reason)
        {
            reason = Reason;
            return Record("CheckCreateControlJobCondition " + string.Join(",", modules));
        }

        public bool StartControlJob(string controlJob)
        {
            return Record("StartControlJob " + controlJob);
        }

        public bool StopControlJob(string controlJob)
        {
            return Record("StopControlJob " + controlJob);
        }

        public bool AbortControlJob(string controlJob)
        {
            return Record("AbortControlJob " + controlJob);
        }

        public bool PauseControlJob(string controlJob)
        {
            return Record("PauseControlJob " + controlJob);
        }

        public bool ResumeControlJob(string controlJob)
        {
            return Record("ResumeControlJob " + controlJob);
        }

        public bool CheckAuto()
        {
            return Auto;
        }

        public void UpdateControlJobModule(string controlJobId, string moduleName)
        {
            Record("UpdateControlJobModule " + controlJobId + " " + moduleName);
        }
    }
}
