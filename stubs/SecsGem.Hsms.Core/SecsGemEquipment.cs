// Stand-in for the HSMS SECS/GEM driver (SecsGem.Hsms.Core): a plain in-process link to the factory
// host, with no sockets. The host side (HostConnect, HostDisconnect, HostSend, HostMessages) is for
// the runtime and tests: it plays the factory host.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;
using SecsGem.Core;
using SecsGem.Core.EnumData;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using SecsGem.Core.Variables;
using SecsGem.Hsms.Core.Spooling;

namespace SecsGem.Hsms.Core
{
    public class NetOptions
    {
        public int T3 { get; set; } = 45000;
        public int T5 { get; set; } = 10000;
        public int T6 { get; set; } = 5000;
        public int T7 { get; set; } = 10000;
        public int T8 { get; set; } = 5000;
        public int Port { get; set; } = 5000;
        public int HeartInterval { get; set; } = 10000;
        public bool SupportValidIpRestrict { get; set; }
        public string ValidIps { get; set; }
    }

    public class HsmsLogMamager
    {
        public static HsmsLogMamager Instance
        {
            get { return Singleton<HsmsLogMamager>.Instance; }
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");
        }
    }

    public class SecsGemEquipment
    {
        private readonly GemConfiguration _configuration;
        private string _moduleName;
        private volatile bool _selected;

        public SecsGemEquipment(string gemXmlPath)
        {
            _configuration = GemConfiguration.Load(gemXmlPath);
            SpoolingManager.Instance.Deliver = DeliverToHost;
        }

        public event Func<SecsMessage, bool> OnMessageTriggerEvent;

        public event EventHandler<CommunicationState> OnCommunicationStateChanged;

        public bool IsRunning { get; private set; }

        public NetOptions Options { get; private set; }

        public ushort SessionId { get; private set; }

        /// <summary>
        /// What the equipment sent to the host, in order.
        /// </summary>
        public BlockingCollection<SecsMessage> HostMessages { get; } = new BlockingCollection<SecsMessage>();

        public void Init(string moduleName)
        {
            _moduleName = moduleName;
            SecsGemDataUtil.Register(moduleName, _configuration);
        }

        public void Start(NetOptions options, ushort sessionId)
        {
            Options = options;
            SessionId = sessionId;
            IsRunning = true;
            Report(CommunicationState.NOT_CONNECTED);
        }

        public void Stop()
        {
            IsRunning = false;
            _selected = false;
        }

        /// <summary>
        /// Host side: the host connects and selects the session.
        /// </summary>
        public void HostConnect()
        {
            if (!IsRunning)
                return;
            Report(CommunicationState.Connected);
            _selected = true;
            Report(CommunicationState.SELECTED);
        }

        /// <summary>
        /// Host side: the host drops the link.
        /// </summary>
        public void HostDisconnect()
        {
            _selected = false;
            if (IsRunning)
                Report(CommunicationState.NOT_CONNECTED);
        }

        /// <summary>
        /// Host side: a message from the host; the result is the application's.
        /// </summary>
        public bool HostSend(SecsMessage message)
        {
            HsmsLogMamager.Instance.Info("Host -> " + message);
            return OnMessageTriggerEvent != null && OnMessageTriggerEvent(message);
        }

        /// <summary>
        /// Stands for the host answering the equipment's S1F1 on a selected link.
        /// </summary>
        public void Online()
        {
            if (_selected)
                OP.DoOperation(_moduleName + SecsGemKeys.ModuleControlStatus, ControlState.ATTEMPT_ONLINE);
            else
                HsmsLogMamager.Instance.Warn("Online: link not selected");
        }

        public void SendMessage(SecsMessage message)
        {
            if (_selected)
                DeliverToHost(message);
            else if (!SpoolingManager.Instance.Spool(message))
                HsmsLogMamager.Instance.Warn("Link not selected, dropped " + message);
        }

        private void DeliverToHost(SecsMessage message)
        {
            HsmsLogMamager.Instance.Info("Equipment -> " + message);
            HostMessages.Add(message);
        }

        private void Report(CommunicationState state)
        {
            OnCommunicationStateChanged?.Invoke(this, state);
        }

        public void EnableSpooling()
        {
            SpoolingManager.Instance.IsEnabled = true;
        }

        public void DisableSpooling()
        {
            SpoolingManager.Instance.IsEnabled = false;
        }

        /// <summary>
        /// S6F11: L,3 &lt;U4 DATAID&gt; &lt;U4 CEID&gt; &lt;L,a &lt;L,2 &lt;U4 RPTID&gt; &lt;L,b V...&gt;&gt;&gt; with the
        /// variables' current values.
        /// </summary>
        public void NotifyEvent(string eventName, System.Collections.Generic.Dictionary<string, string> dvid, System.Collections.Generic.Dictionary<string, object> objDvid)
        {
            var collectionEvent = _configuration.CollectionEvents.FirstOrDefault(e => e.Name == eventName);
            if (collectionEvent == null)
            {
                HsmsLogMamager.Instance.Warn("Unknown event " + eventName);
                return;
            }
            var reports = new ListItem();
            foreach (var report in _configuration.Reports.Where(r => collectionEvent.Reports.Contains(r.Id)))
            {
                var values = new ListItem();
                foreach (var variable in report.Variables)
                {
                    Variable found = variable.VariableType == ReportVariableType.Status
                        ? _configuration.StatusVariables.FirstOrDefault(v => v.Id == variable.Id)
                        : _configuration.DataVariables.FirstOrDefault(v => v.Id == variable.Id);
                    if (found != null)
                        values.AddItem(found.Value ?? ItemUtil.GetEmptyItem(found.ValueType, _configuration.Encoding));
                }
                reports.AddItem(new ListItem(new UIntItem((uint)report.Id), values));
            }
            SendPrimary(6, 11, new ListItem(new UIntItem(0), new UIntItem((uint)collectionEvent.Id), reports));
        }

        /// <summary>
        /// S5F1: L,3 &lt;B ALCD&gt; &lt;U4 ALID&gt; &lt;A ALTX&gt;, ALCD with the alarm-set bit.
        /// </summary>
        public void NotifyAlarm(string alarmName)
        {
            var alarm = _configuration.Alarms.FirstOrDefault(a => a.Name == alarmName);
            if (alarm == null)
            {
                HsmsLogMamager.Instance.Warn("Unknown alarm " + alarmName);
                return;
            }
            SendPrimary(5, 1, new ListItem(new Item(DataFormat.SecsBinary, (byte)0x80), new UIntItem((uint)alarm.Id),
                new StringItem(DataFormat.ASCII, alarm.Text, _configuration.Encoding)));
        }

        private void SendPrimary(byte stream, byte function, Item data)
        {
            var header = SecsMessageHeaderBuilder.Instance.BuilderPrimaryHeader(SessionId, stream, function, HeaderType.Data, 0, 0);
            SendMessage(new SecsMessage(header, data));
        }

        public void SetDataVariableValue(string key, object value)
        {
            SetValue(_configuration.DataVariables.FirstOrDefault(v => v.LogicalName == key), value);
        }

        public void SetStatusVariableValue(string key, object value)
        {
            SetValue(_configuration.StatusVariables.FirstOrDefault(v => v.LogicalName == key), value);
        }

        public void InitEquipmentConstantValue(string pathName, object value, object defaultValue, object max, object min)
        {
            SetValue(_configuration.EquipmentConstants.FirstOrDefault(v => v.LogicalName == pathName), value ?? defaultValue);
        }

        /// <summary>
        /// A changed constant raises the module's status operation, which saves the constants.
        /// </summary>
        public void SetEquipmentConstantValue(string ceId, object value)
        {
            var constant = _configuration.EquipmentConstants.FirstOrDefault(v => v.LogicalName == ceId);
            if (constant == null)
            {
                HsmsLogMamager.Instance.Warn("Unknown equipment constant " + ceId);
                return;
            }
            SetValue(constant, value);
            OP.DoOperation(_moduleName + SecsGemKeys.ModuleStatus);
        }

        private void SetValue(Variable variable, object value)
        {
            if (variable != null)
                variable.Value = value == null ? null : ItemUtil.GetItem(variable.ValueType, value, _configuration.Encoding);
        }
    }
}
