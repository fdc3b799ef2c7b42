// Stand-in for the equipment framework's load-port hardware unit
// (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts): no device is driven; each port keeps
// its carrier tag and logs the load and unload requests. The runtime plays the hardware by calling
// the IE87CallBack callbacks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts
{
    public interface IE87CallBack
    {
        void CarrierArrive();
        void CarrerRemove(string carrierID);
        void CarrierIDReadSuccess(string carrierID);
        void CarrierIDReadFail();
        void MappingComplete(string carrierID, string slotmap);
        void LoadStart();
        void LoadComplete();
        void UnloadComplete();
        void OnLPHomed();
    }

    public class LoadPortDefine
    {
        public const string LOADPORT_NAME = "{0}{1}";
        public const string LP_MODULE = "LP";
        public const string STATE_TRANSFERSTATUS = "{0}{1}.TransferState";
        public const string STATE_RESERVATIONSTATE = "{0}{1}.IsReserved";
        public const string STATE_ACCESSSTATUS = "{0}{1}.AccessStatus";
        public const string STATE_SLOTMAPSTATUS = "{0}{1}.SlotMapStatus";
        public const string STATE_CARRIERIDSTATUS = "{0}{1}.CarrierIdStatus";
        public const string LP_PARAM_AUTOONLY = "LoadPort.AutoOnly";
    }

    /// <summary>
    /// One per port name.
    /// </summary>
    public class LoadPort
    {
        private static readonly ConcurrentDictionary<string, LoadPort> s_ports = new ConcurrentDictionary<string, LoadPort>();

        private LoadPort(string name)
        {
            Name = name;
        }

        public static LoadPort GetLoadPort(string name)
        {
            return s_ports.GetOrAdd(name, n => new LoadPort(n));
        }

        public string Name { get; }

        /// <summary>
        /// What the port's RFID reader reads and writes; empty when no tag is present.
        /// </summary>
        public string CarrierTag { get; set; } = "";

        /// <summary>
        /// Load and unload requests, in order.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        public bool ReadCarrierTag(out string tag, out string reason)
        {
            tag = CarrierTag;
            reason = string.IsNullOrEmpty(tag) ? Name + " no carrier tag read" : string.Empty;
            return reason.Length == 0;
        }

        public void WriteCarrierTag(string tag)
        {
            CarrierTag = tag;
        }

        public void Load()
        {
            Request("Load");
        }

        public void Unload()
        {
            Request("Unload");
        }

        private void Request(string request)
        {
            lock (Requests)
                Requests.Add(request);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [LOADPORT] {Name} {request} requested");
        }
    }
}
