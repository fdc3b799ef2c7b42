/*
 * Runs the equipment side of a SECS/GEM link: it owns one SecsGemEquipment, keeps the GEM control
 * state, and bridges them with the data, operation and event centres. Initialize must run first.
 * It builds the equipment from the GEM XML file, seeds equipment constants from configuration,
 * registers operation handlers, and starts a periodic job that copies polled data into status
 * variables. Operation commands start or stop communication or switch the control state, and
 * communication callbacks move it between UNKNOWN, ATTEMPT_ONLINE and EQU_OFFLINE. Host messages
 * reach an analyser only while the state is ONLINE_REMOTE, and callers push events, alarms and
 * process-job reports through the Notify methods.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.Jobs;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.E94.Model;
using SecsGem.Core.Application.Utility;
using SecsGem.Core.EnumData;
using SecsGem.Core.Utility;
using SecsGem.Core.Variables;
using SecsGem.Hsms.Core;
using SecsGem.Hsms.Core.Spooling;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application
{
    public class SecGemApplication : Singleton<SecGemApplication>
    {
        private const string TERMINAL_MSG = "TerminalMessage";
        private const string CONTROL_STATE_LOCAL_EVENT = "ControlStateLOCAL";
        private const string CONTROL_STATE_REMOTE_EVENT = "ControlStateREMOTE";
        private const string EQUIPMENT_OFFLINE_EVENT = "EquipmentOFFLINE";
        private const string LP_TRANSFER_STATE_CHANGE_EVENT = "LoadPortTransferState";
        private const string LP_READY_TO_UNLOAD_EVENT = "LoadPortReadyToUnload";
        private const string CARRIER_ID_STATUS_CHANGED_EVENT = "CarrierIdStatus";

        /// <summary>
        /// Logical name of the current-time variable. It fills the time entry of every
        /// control-state and offline event and is computed locally rather than polled.
        /// </summary>
        private string TIME_DATA_VID = SecsGemKeyword.CurrentTime;
        /// <summary>
        /// Status variables named here are skipped by data-centre polling in CheckStatusVariable
        /// and filled by UpdateStatusVariableValue instead. Only the time variable is added, by
        /// SubscribeModuleDataVariables.
        /// </summary>
        private List<string> SYS_DATA_VID_SUBJECT = new List<string>();

        /// <summary>
        /// Changed by operation commands, module control-state reports and communication callbacks.
        /// It must be ONLINE_REMOTE for host messages to be analysed.
        /// </summary>
        private ControlState _controlState = ControlState.UNKNOWN;
        public SecsGemEquipment _secsGemEquipment = null;
        private PeriodicJob _periodicJob = null;
        /// <summary>
        /// Last communication state seen while the equipment was running. It tells a fresh SELECTED
        /// from a repeated one and is published through the data centre.
        /// </summary>
        private CommunicationState _lastCommunicationState = CommunicationState.DISABLED;

        /// <summary>
        /// Both flags are read from configuration in Start, and only the string "1" enables them.
        /// _waitLocalMode makes a new selection go online at once. _isHostInitiateOfflineEnable
        /// makes a resolved online attempt end in ONLINE_REMOTE instead of ONLINE_LOCAL.
        /// </summary>
        private bool _waitLocalMode = false;
        private bool _isHostInitiateOfflineEnable = false;
        /// <summary>
        /// Prefix for module-scoped operation keys and the module passed to every data-utility
        /// lookup.
        /// </summary>
        private string _moduleName = "MODULE";
        private string _gemXmlPath = "";

        /// <summary>
        /// Session id from configuration. It stays 0 when the key is missing or does not parse, and
        /// is also stamped on the S16 messages built here.
        /// </summary>
        private ushort sessionId = 0;

        /// <summary>
        /// Set by a SetRemote command so that the next ATTEMPT_ONLINE report is accepted even while
        /// EQU_OFFLINE. It is cleared when that report is consumed.
        /// </summary>
        private bool _onlineRequested = false;

        /// <summary>
        /// Raised after the control state has been updated for a communication change, except for a
        /// repeated SELECTED.
        /// </summary>
        public event EventHandler<CommunicationState> OnCommunicationStateChanged;

        public IEquipmentCommand EquipmentCommand { get; set; }

        /// <summary>
        /// GEM Control State
        /// </summary>
        public ControlState ControlState
        {
            get { return _controlState; }
            // Setting this only stores the state. Unlike the command paths, it neither updates the
            // data utility nor raises a control-state event.
            set { _controlState = value; }
        }


        /// <summary>
        /// Initailize the GEM configuration
        /// </summary>
        /// <param name="gemXmlPath">GEM configuration file path</param>
        public void Initialize(string gemXmlPath, int installedLpCount)
        {
            _gemXmlPath = gemXmlPath;

            Singleton<E87LoadPortManager>.Instance.Initialize(installedLpCount);

            Singleton<E94ControlJobManager>.Instance.Initialize();

            _secsGemEquipment = new SecsGemEquipment(gemXmlPath);
            // Handlers are attached after Init, and InitEquipmentConstant needs the equipment
            // created here, so these steps must stay in this order.
            _secsGemEquipment.Init(_moduleName);
            _secsGemEquipment.OnMessageTriggerEvent += _secsGemEquipment_OnMessageTriggerEvent;
            _secsGemEquipment.OnCommunicationStateChanged += _secsGemEquipment_OnCommunicationStateChanged;
            InitEquipmentConstant();
            SubscribeModuleDataVariables();

            // Calls CheckStatusVariable with an interval of 200. SubscribeModuleDataVariables has
            // to run first so that the time variable is computed locally instead of polled.
            _periodicJob = new PeriodicJob(200, CheckStatusVariable, "SECS", true, true);
            SubscribeOPManager();
            SubscribeDataItem();
            PublishSecsGemEvents();
        }

        #region 订阅DataCenter   
        private void SubscribeDataItem()
        {
            // Communication state and control state are exposed as names and saved to the
            // database. The numeric control state is exposed separately without saving.
            DATA.Subscribe(SecsGemKeys.EqupmentStatus, () => _lastCommunicationState.ToString(), SubscriptionAttribute.FLAG.SaveDB);
            DATA.Subscribe(SecsGemKeys.CurrentControlState, () => _controlState.ToString(), SubscriptionAttribute.FLAG.SaveDB);
            DATA.Subscribe(SecsGemKeys.ControlState, () => (int)_controlState, SubscriptionAttribute.FLAG.IgnoreSaveDB);
        }
        #endregion

        #region 发布事件
        private void PublishSecsGemEvents()
        {
            // The local control-state event is registered here under the carrier-operation-mode
            // source as an alarm-level UI notification, and again below as a terminal message.
            EV.Subscribe(new EventItem(CarrierOperationMode.WithCarrierOperationMode.ToString(), CONTROL_STATE_LOCAL_EVENT, CONTROL_STATE_LOCAL_EVENT, EventLevel.Alarm, EventType.EventUI_Notify));

            EV.Subscribe(new EventItem(TERMINAL_MSG, CONTROL_STATE_LOCAL_EVENT, CONTROL_STATE_LOCAL_EVENT));
            EV.Subscribe(new EventItem(TERMINAL_MSG, CONTROL_STATE_REMOTE_EVENT, CONTROL_STATE_REMOTE_EVENT));
            EV.Subscribe(new EventItem(TERMINAL_MSG, EQUIPMENT_OFFLINE_EVENT, EQUIPMENT_OFFLINE_EVENT));
            EV.Subscribe(new EventItem(TERMINAL_MSG, LP_TRANSFER_STATE_CHANGE_EVENT, LP_TRANSFER_STATE_CHANGE_EVENT));
            EV.Subscribe(new EventItem(TERMINAL_MSG, LP_READY_TO_UNLOAD_EVENT, LP_READY_TO_UNLOAD_EVENT));
            EV.Subscribe(new EventItem(TERMINAL_MSG, CARRIER_ID_STATUS_CHANGED_EVENT, CARRIER_ID_STATUS_CHANGED_EVENT));
        }
        #endregion
        #region 订阅操作中心
        /// <summary>
        /// 订阅OPManager
        /// </summary>
        private void SubscribeOPManager()
        {
            // Module-scoped keys are built by prefixing _moduleName, so a publisher must use the
            // same prefix.
            OP.Subscribe(SecsGemKeys.GemCommand, OnGemCommand);
            OP.Subscribe(SecsGemKeys.ProcessJobStateChanged, OnProcessJobStateChanged);
            OP.Subscribe(SecsGemKeys.ControlJobStateChanged, OnControlJobStateChanged);
            OP.Subscribe(_moduleName + SecsGemKeys.ModuleStatus, ModuleComsChanged);
            OP.Subscribe(_moduleName + SecsGemKeys.ModuleDataVariable, SetDataItemValue);
            OP.Subscribe(_moduleName + SecsGemKeys.ModuleControlStatus, ModuleControlStateChanged);
            OP.Subscribe(SecsGemKeys.SetEquipmentConstant, SetEquipmentConstant);
        }
        private bool ModuleComsChanged(string action, object[] arg)
        {
            // Writes the module's current equipment variables back to the GEM XML file. Nothing is
            // saved when none are returned.
            var equipmentVariables = SecsGemDataUtil.GetEquipmentVariables(_moduleName);
            if(equipmentVariables != null)
                EquipmentVariableUtil.SaveEquipmentVariables(equipmentVariables, _gemXmlPath);
            return true;
        }

        /// <summary>
        /// 设置模块数据变量
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool SetDataItemValue(string action, object[] arg)
        {
            // arg[0] is the configuration key and arg[1] its value as text. Unknown keys are only
            // logged, and the call still returns true.
            if (SC.ContainsItem(arg[0].ToString()))
            {
                SC.SetItemValueStringFormat(arg[0].ToString(), arg[1].ToString());
            }
            else
            {
                Singleton<HsmsLogMamager>.Instance.Warn("找不到键值'" + arg[0].ToString() + "'");
            }
            return true;
        }

        /// <summary>
        /// 设备当前状态变更
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ModuleControlStateChanged(string action, object[] arg)
        {
            if (null != arg && arg.Length > 0)
            {
                ControlState controlModeStatus = (ControlState)arg[0];
                // ATTEMPT_ONLINE is resolved to an online state rather than stored. While
                // EQU_OFFLINE it is ignored unless a SetRemote request is pending. Otherwise it
                // becomes ONLINE_REMOTE when host-initiated offline is enabled, or ONLINE_LOCAL
                // when it isn't, and the pending request is cleared.
                if(controlModeStatus == ControlState.ATTEMPT_ONLINE)
                {
                    if (_controlState == ControlState.EQU_OFFLINE && !_onlineRequested)
                        return true;
                    controlModeStatus = _isHostInitiateOfflineEnable ? ControlState.ONLINE_REMOTE : ControlState.ONLINE_LOCAL;
                    if (_onlineRequested)
                        _onlineRequested = false;

                }
                else
                {
                    controlModeStatus = (ControlState)arg[0];
                }

                // Any state other than ONLINE_REMOTE, including EQU_OFFLINE, is reported with the
                // local control-state event. Both events carry the formatted current time and the
                // state as an integer.
                _controlState = controlModeStatus;
                SecsGemDataUtil.SetControlState(_moduleName, _controlState);
                if (_controlState == ControlState.ONLINE_REMOTE)
                {
                    var eventName = CONTROL_STATE_REMOTE_EVENT;
                    var dataDic = new SerializableDictionary<string, object> {
                        { TIME_DATA_VID, DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName)) },
                        { SecsGemKeys.ControlState, (int)_controlState }
                    };
                    EV.Notify(eventName, dataDic);
                }
                else
                {
                    var eventName = CONTROL_STATE_LOCAL_EVENT;
                    var dataDic = new SerializableDictionary<string, object> {
                        { TIME_DATA_VID, DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName)) },
                        { SecsGemKeys.ControlState, (int)_controlState }
                    };
                    EV.Notify(eventName, dataDic);
                }
            }
            return true;
        }
        /// <summary>
        /// Used by the explicit SetOnlineLocal and SetOnlineRemote commands. Each helper sends
        /// whatever state is already stored in _controlState.
        /// </summary>
        private void NotifyControlStateLocal()
        {
            var eventName = CONTROL_STATE_LOCAL_EVENT;
            var dataDic = new SerializableDictionary<string, object> {
                { TIME_DATA_VID, DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName)) },
                { SecsGemKeys.ControlState, (int)_controlState }
            };
            EV.Notify(eventName, dataDic);
        }
        private void NotifyControlStateRemote()
        {
            var eventName = CONTROL_STATE_REMOTE_EVENT;
            var dataDic = new SerializableDictionary<string, object> {
                { TIME_DATA_VID, DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName)) },
                { SecsGemKeys.ControlState, (int)_controlState }
            };
            EV.Notify(eventName, dataDic);
        }
        private bool SetEquipmentConstant(string action, object[] arg)
        {
            // Needs an id and a value; null or shorter argument arrays are ignored. The value is
            // passed on as its string form.
            if (arg == null || arg.Length < 2)
            {
                return true;
            }
            string ceId = arg[0].ToString();
            object ceValue = arg[1].ToString();
            _secsGemEquipment.SetEquipmentConstantValue(ceId, ceValue);
            return true;
        }
        /// <summary>
        /// 获取需要订阅的
        /// </summary>
        private void SubscribeModuleDataVariables()
        {
            // Marks the time variable for local computation in CheckStatusVariable instead of
            // data-centre polling.
            SYS_DATA_VID_SUBJECT.Add(TIME_DATA_VID);
        }

        private bool OnGemCommand(string action, object[] arg)
        {
            // Only the command name in arg[0] is used; no arguments reach ExecuteGemCommand.
            ExecuteGemCommand(arg[0].ToString(), null);
            return true;
        }

        private void ExecuteGemCommand(string command, object[] args)
        {
            // Unknown command names fall through and do nothing.
            switch (command)
            {
                case SecsGemKeys.StartModuleComms:
                    Start();
                    break;
                case SecsGemKeys.StopModuleComms:
                    StopModuleComms();
                    break;
                // SetOnlineLocal and SetOnlineRemote set the state directly and raise its event.
                // SetRemote only asks the equipment to go online and flags the request, so the
                // later ATTEMPT_ONLINE report is accepted.
                case SecsGemKeys.SetOnlineLocal:
                    _controlState = ControlState.ONLINE_LOCAL;
                    SecsGemDataUtil.SetControlState(_moduleName, _controlState);
                    NotifyControlStateLocal();
                    break;
                case SecsGemKeys.SetRemote:
                    _onlineRequested = true;
                    GemSetOnlineRemoteCommand();
                    break;
                case SecsGemKeys.SetOffline:
                    GemSetOfflineCommand();
                    break;
                case SecsGemKeys.SetOnlineRemote:
                    _controlState = ControlState.ONLINE_REMOTE;
                    SecsGemDataUtil.SetControlState(_moduleName, _controlState);
                    NotifyControlStateRemote();
                    break;
                case SecsGemKeys.EnableSpooling:
                    _secsGemEquipment.EnableSpooling();
                    break;
                case SecsGemKeys.DisableSpooling:
                    _secsGemEquipment.DisableSpooling();
                    break;
            }
        }
        #endregion
        #region 启动模块通讯功能

        public void Start()
        {
            // Timeouts and the heartbeat are read from configuration and multiplied by 1000, so a
            // T3 of 45 becomes 45000 in NetOptions. The port is copied as is, and missing keys
            // leave the NetOptions defaults.
            NetOptions netConfig = new NetOptions();
            if (SC.ContainsItem(SecsGemKeys.T3))
            {
                netConfig.T3 = SC.GetValue<int>(SecsGemKeys.T3) * 1000;
            }
            if (SC.ContainsItem(SecsGemKeys.T5))
            {
                netConfig.T5 = SC.GetValue<int>(SecsGemKeys.T5) * 1000;
            }
            if (SC.ContainsItem(SecsGemKeys.T6))
            {
                netConfig.T6 = SC.GetValue<int>(SecsGemKeys.T6) * 1000;
            }
            if (SC.ContainsItem(SecsGemKeys.T7))
            {
                netConfig.T7 = SC.GetValue<int>(SecsGemKeys.T7) * 1000;
            }
            if (SC.ContainsItem(SecsGemKeys.T8))
            {
                netConfig.T8 = SC.GetValue<int>(SecsGemKeys.T8) * 1000;
            }
            if (SC.ContainsItem(SecsGemKeys.Port))
            {
                netConfig.Port = SC.GetValue<int>(SecsGemKeys.Port);
            }
            if (SC.ContainsItem(SecsGemKeys.HeartInterval))
            {
                netConfig.HeartInterval = SC.GetValue<int>(SecsGemKeys.HeartInterval) * 1000;
            }

            var sysInfo = SecsGemDataUtil.GetSystemInfo(_moduleName);
            // Without system info, IP restriction is off and the valid IP list is empty.
            netConfig.SupportValidIpRestrict = sysInfo != null && sysInfo.SupportValidIpRestrict;
            netConfig.ValidIps = sysInfo == null ? "" : sysInfo.ValidIps;

            _waitLocalMode = SC.ContainsItem(SecsGemKeys.WaitForLocalMode) && SC.GetStringValue(SecsGemKeys.WaitForLocalMode) == "1";
            _isHostInitiateOfflineEnable = SC.ContainsItem(SecsGemKeys.HostInitOfflineEnable) && SC.GetStringValue(SecsGemKeys.HostInitOfflineEnable) == "1";
            // A value that fails to parse leaves sessionId at 0, because TryParse writes 0 on
            // failure.
            if (SC.ContainsItem(SecsGemKeys.SessionId))
                ushort.TryParse(SC.GetStringValue(SecsGemKeys.SessionId), out sessionId);

            _secsGemEquipment.Start(netConfig, sessionId);
            // The state is reset after starting, and communication callbacks move it on from
            // there.
            _controlState = ControlState.UNKNOWN;
            Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
        }

        #endregion

        #region 停止模块通讯功能
        private void StopModuleComms()
        {
            // The last communication state is forced to DISABLED, so the next SELECTED counts as a
            // fresh one. States raised while the equipment isn't running don't overwrite it.
            _secsGemEquipment.Stop();
            _lastCommunicationState = CommunicationState.DISABLED;

            _controlState = ControlState.EQU_OFFLINE;
            Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
        }
        #endregion

        #region 切换到Offline模式
        private void GemSetOfflineCommand()
        {
            // Unlike StopModuleComms, this keeps communication running, records the state in the
            // data utility and raises the offline event.
            _controlState = ControlState.EQU_OFFLINE;
            SecsGemDataUtil.SetControlState(_moduleName, _controlState);

            var eventName = EQUIPMENT_OFFLINE_EVENT;
            var dataDic = new SerializableDictionary<string, object> {
                { TIME_DATA_VID, DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName)) },
                { SecsGemKeys.ControlState, (int)_controlState }
            };
            EV.Notify(eventName, dataDic);
            Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
        }
        #endregion

        #region 切换到Online Remote模式
        private void GemSetOnlineRemoteCommand()
        {
            // Only asks the equipment to go online; _controlState is not changed here.
            _secsGemEquipment.Online();
        }
        #endregion

        private void InitEquipmentConstant()
        {
            // Each configuration item is seeded as an equipment constant with its value, default,
            // maximum and minimum.
            var ceList = SC.GetItemList();
            if (null != ceList)
            {
                foreach (var item in ceList)
                {
                    _secsGemEquipment.InitEquipmentConstantValue(item.PathName, item.Value, item.Default, item.Max, item.Min);
                }
            }
        }
        private bool _secsGemEquipment_OnMessageTriggerEvent(SecsMessage secsMessage)
        {
            // Host messages are rejected with false unless the state is ONLINE_REMOTE.
            if (_controlState != ControlState.ONLINE_REMOTE)
            {
                Singleton<HsmsLogMamager>.Instance.Error("-------------->Secs Message Abort Because '" + _controlState.ToString() + "' Is Not ONLINE REMOTE");
                return false;
            }
            var analyser = AnalyseFactory.CreateAnalyser(secsMessage.Header.Stream, secsMessage.Header.Function);

            // These setters keep only the first non-null value on the shared singleton, so
            // repeating the assignment for each message leaves the first objects in place.
            analyser.ModuleName = _moduleName;
            analyser.SecsGemEquipment = _secsGemEquipment;
            analyser.EquipmentCommand = EquipmentCommand;

            return analyser.Analyse(secsMessage);
        }

        private void _secsGemEquipment_OnCommunicationStateChanged(object sender, CommunicationState e)
        {
            // A SELECTED after any other state either goes online at once and deactivates
            // spooling, when waiting for local mode is set, or drops to EQU_OFFLINE. A repeated
            // SELECTED is only logged and returns before the state is recorded or the event is
            // forwarded.
            if (e == CommunicationState.SELECTED)
            {
                if (_lastCommunicationState != CommunicationState.SELECTED)
                {
                    if (_waitLocalMode)
                    {
                        _secsGemEquipment.Online();
                        Singleton<SpoolingManager>.Instance.SetInActive();
                    }
                    else
                    {
                        _controlState = ControlState.EQU_OFFLINE;
                        Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
                    }
                }
                else
                {
                    Singleton<HsmsLogMamager>.Instance.Info("-------------->Equipment Is Selecting Status");
                    return;
                }
            }
            else if (e == CommunicationState.Connected)
            {
                // Connected resets to UNKNOWN, and RETRY or NOT_CONNECTED mark ATTEMPT_ONLINE.
                // Other states leave the control state as it is.
                _controlState = ControlState.UNKNOWN;
                Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
            }
            else if (e == CommunicationState.RETRY || e == CommunicationState.NOT_CONNECTED)
            {
                _controlState = ControlState.ATTEMPT_ONLINE;
                Singleton<HsmsLogMamager>.Instance.Info("-------------->Change to:" + _controlState.ToString());
            }
            // States raised while the equipment is not running are forwarded but not remembered.
            if (_secsGemEquipment.IsRunning)
            {
                _lastCommunicationState = e;
            }

            if (OnCommunicationStateChanged != null)
                OnCommunicationStateChanged(sender, e);

        }

        public void NotifyEvent(string eventName, Dictionary<string, string> dvid, Dictionary<string, object> objDvid)
        {
            // Values are stored even when communication is stopped or the name is empty. The event
            // itself is sent only while running.
            SetDataItemValues(dvid, objDvid);

            if (_secsGemEquipment.IsRunning)
            {
                if (!string.IsNullOrEmpty(eventName))
                {
                    _secsGemEquipment.NotifyEvent(eventName, dvid, objDvid);
                }
            }
        }

        public void NotifyAlarm(string alarmName, Dictionary<string, string> dvid, Dictionary<string, object> objDvid)
        {
            SetDataItemValues(dvid, objDvid);

            if (_secsGemEquipment.IsRunning)
            {
                if (!string.IsNullOrEmpty(alarmName))
                {
                    // Only the alarm name is passed on; the variable values are stored but not
                    // sent with it.
                    _secsGemEquipment.NotifyAlarm(alarmName);
                }
            }
        }

        public void NotifyProcessJob(string processJobId, string eventName, Dictionary<string, string> dvid, Dictionary<string, object> objDvid)
        {
            SetDataItemValues(dvid, objDvid);

            // Unlike NotifyEvent, this makes no running check. The S16F9 message is sent when the
            // event name resolves to a collection event, and skipped otherwise.
            if (!string.IsNullOrEmpty(eventName))
            {
                var collectionEvent = SecsGemDataUtil.GetCollectionEventByName(_moduleName, eventName);
                if (null != collectionEvent)
                {
                    var secsMessage = E40ProcessJobMessageFactory.CreateS16F9EventMessage(_moduleName, sessionId, processJobId, collectionEvent, dvid, objDvid);
                    _secsGemEquipment.SendMessage(secsMessage);
                }
            }
        }

        private void SetDataItemValues(Dictionary<string, string> dvid, Dictionary<string, object> objDvid)
        {
            if (null != dvid)
            {
                // Each key is written both as a data variable and as a status variable. Object
                // values are written after string values.
                foreach (var key in dvid.Keys)
                {
                    _secsGemEquipment.SetDataVariableValue(key, dvid[key]);
                }
                foreach (var key in dvid.Keys)
                {
                    _secsGemEquipment.SetStatusVariableValue(key, dvid[key]);
                }
            }
            if (null != objDvid)
            {
                foreach (var key in objDvid.Keys)
                {
                    _secsGemEquipment.SetDataVariableValue(key, objDvid[key]);
                }
                foreach (var key in objDvid.Keys)
                {
                    _secsGemEquipment.SetStatusVariableValue(key, objDvid[key]);
                }
            }
        }
        private bool CheckStatusVariable()
        {
            // Each status variable is polled from the data centre by its logical name, except
            // names in SYS_DATA_VID_SUBJECT, which are computed locally.
            var variations = SecsGemDataUtil.GetAllStatusVariableIds(_moduleName);
            for (int i = 0; i < variations.Count; i++)
            {
                var state = SecsGemDataUtil.GetStatusVariableById(_moduleName, variations[i]);
                if (!SYS_DATA_VID_SUBJECT.Contains(state.LogicalName))
                {
                    _secsGemEquipment.SetStatusVariableValue(state.LogicalName, DATA.Poll(state.LogicalName));
                }
                else
                {
                    UpdateStatusVariableValue(state);
                }
            }

            return true;
        }
        private void UpdateStatusVariableValue(StatusVariable svState)
        {
            // Only the time variable is handled; it is set to the current time in the system time
            // format.
            if (svState.LogicalName == TIME_DATA_VID)
            {
                var currentTime = DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(_moduleName));
                _secsGemEquipment.SetStatusVariableValue(svState.LogicalName, currentTime);
            }
        }

        private void NotifyE40ProcessState(string dvName, E40ProcessJobMilestone e40Milestone)
        {
            // Sends an S16F7 milestone alert, with dvName carrying the process job id.
            var message = E40ProcessJobMessageFactory.CreateS16F7EventMessage(_moduleName, sessionId, dvName, e40Milestone, true, "");
            if (null != _secsGemEquipment)
                _secsGemEquipment.SendMessage(message);
        }
        #region 观察者(这里观察有场景过来的事件，进行对应的逻辑判断)

        private bool OnProcessJobStateChanged(string action, object[] args)
        {
            // args[0] is the framework job id and args[1] its framework state. Jobs unknown to the
            // E40 manager are only logged.
            string processJobId = args[0].ToString();
            MECF.Framework.Common.Jobs.EnumProcessJobState state = (MECF.Framework.Common.Jobs.EnumProcessJobState)args[1];
            var e40Job = Singleton<E40ProcessJobManager>.Instance.GetProcessJobById(processJobId);

            Singleton<HsmsLogMamager>.Instance.Info($"Job[{processJobId}]<{state.ToString()}>");

            if (null != e40Job)
            {
                // The framework state is mapped to an E40 state. PROCESSING stamps the start time;
                // PROCESS_COMPLETE stamps the end time and removes the job from the manager.
                e40Job.ProcessJobState = E40ProcessJobUtil.SwitchProcessJobState(state);
                if (e40Job.ProcessJobState == E40ProcessJobState.PROCESSING)
                {
                    e40Job.StartTime = DateTime.Now;
                }
                else if (e40Job.ProcessJobState == E40ProcessJobState.PROCESS_COMPLETE)
                {
                    e40Job.EndTime = DateTime.Now;
                }
                if (e40Job.ProcessJobState == E40ProcessJobState.PROCESS_COMPLETE)
                {
                    Singleton<E40ProcessJobManager>.Instance.Dequeue(processJobId);
                }

                // Only states the utility marks as milestones produce an S16F7 message.
                if (E40ProcessJobUtil.CheckNotifyMilestone(state))
                {
                    NotifyE40ProcessState(processJobId, E40ProcessJobUtil.SwitchE40ProcessJobMileStone(state));
                }
            }
            return true;
        }

        private bool OnControlJobStateChanged(string action, object[] args)
        {
            // args[0] is the internal control-job name and args[1] its state. The internal state
            // is updated even when no E94 job is linked.
            string innerCJName = args[0].ToString();
            EnumControlJobState state = (EnumControlJobState)args[1];
            Singleton<E94CarrierControlJobManager>.Instance.UpdateInnerCJState(innerCJName, state);

            string e94CJName = Singleton<E94CarrierControlJobManager>.Instance.GetE94CJByInnerCJ(innerCJName);
            if (!string.IsNullOrEmpty(e94CJName))
            {
                // A StartTime still in year 1, the default DateTime, marks a job not yet started,
                // so only the first Executing report stamps it.
                if (state == EnumControlJobState.Executing && Singleton<E94ControlJobManager>.Instance.GetE94ControlJob(e94CJName)?.StartTime.Year == new DateTime().Year)
                {
                    Singleton<E94ControlJobManager>.Instance.GetE94ControlJob(e94CJName).StartTime = DateTime.Now;
                }
            }

            // When the manager reports the E94 job complete, its completion time is stamped before
            // the job is completed.
            if (Singleton<E94CarrierControlJobManager>.Instance.CheckE94ControlJobComplete(e94CJName))
            {
                Singleton<E94ControlJobManager>.Instance.GetE94ControlJob(e94CJName).CompleteTime = DateTime.Now;
                Singleton<E94ControlJobManager>.Instance.CompleteControlJob(e94CJName);
            }
            var carrier = Singleton<E94CarrierControlJobManager>.Instance.GetCarrierIdByInnerCJ(innerCJName);
            if (!string.IsNullOrEmpty(carrier))
            {
                // The carrier linked to the internal job becomes InProcess on Executing and
                // ProcessComplete on Completed. Other states leave it unchanged.
                if (state == EnumControlJobState.Executing)
                {
                    Singleton<E87CarrierManager>.Instance.UpdateProcessState(carrier, (int)E87ProcessState.InProcess);
                }
                else if (state == EnumControlJobState.Completed)
                {
                    Singleton<E87CarrierManager>.Instance.UpdateProcessState(carrier, (int)E87ProcessState.ProcessComplete);
                }
            }

            return true;
        }
        #endregion
    }
}
