/*
 * Tracks one E87 load port. It feeds two kinds of calls into four state machines, which track
 * transfer, carrier ID, slot map and access status. The first kind is load port module events:
 * arrival, ID read, slot mapping, load and unload, and removal. The second is requests such as
 * bind, proceed, cancel, and service or access changes. Carrier-to-port links live in
 * E87AssociateManager and carrier objects in E87CarrierManager, so most handlers update those
 * shared registries alongside posting messages. Local flags record arrival, slot map read and load
 * completion, and UnloadComplete and CarrerRemove reset them for the next carrier. Slot map
 * verification compares a one-character-per-slot string, built from the carrier's slot map, with
 * the string the port reported.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E87.E87StateMachines;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.Utility;
using SecsGem.Hsms.Core;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// E87模块产生的LoadPort - 接收Loadport模块的消息状态消息
    /// </summary>
    public class E87LoadPort : IE87CallBack
    {
        /// <summary>
        /// 内部产生的数据项查询的SUBSYS
        /// </summary>
        const string _moduleName = "LP";

        /// <summary>
        /// 当前loadport中放置的晶圆列表
        /// </summary>
        Dictionary<int, bool> _slotMapDic = new Dictionary<int, bool>();

        /// <summary>
        /// 判断SLOTMAP是否已经读取标志
        /// </summary>
        bool _isSlotmapRead = false;

        /// <summary>
        /// 判断CarrierId是否已经读取
        /// </summary>
        bool _isCarrierReaded = false;

        /// <summary>
        /// 主要用于判断当前Port上是否已经Load Carrier了
        /// </summary>
        bool _isCarrierArrive = false;

        /// <summary>
        /// 当前Loadport上的Carrier是在线需确认状态
        /// </summary>
        bool _isPlacement = false;

        /// <summary>
        /// E87 Loadport是否是空闲的
        /// </summary>
        bool _isIdle = false;

        /// <summary>
        /// 放置的CarrierId,如果为空则没有AP没有提供CarrierId
        /// </summary>
        string _carrierId = "";

        /// <summary>
        /// Built once in the constructor from the LoadPortDefine formats and the port id; passed to
        /// every state machine and used to look up the hardware LoadPort by name.
        /// </summary>
        string _loadportModuleName;

        /// <summary>
        /// Set to Reserved by Bind and Reserved(); cleared by CancelBind, ClearReserved,
        /// CarrierArrive and OnLPHomed. Published through DATA as a bool that is true only for
        /// Reserved.
        /// </summary>
        LoadPortReservationState _reservationState;

        #region E87LoadportState Machine
        /// <summary>
        /// The four machines are created and initialized in the constructor with this object as
        /// their callback; the public status properties and the published DATA values read straight
        /// from them.
        /// </summary>
        E87LoadportTransferStateMachine _transferStateMachine = null;
        E87CarrierIdStateMachine _carrierIdStateMachine = null;
        E87CarrierSlotMapStateMachine _slotMapStateMachine = null;
        E87CarrierAccessStateMachine _accessStateMachine = null;
        #endregion

        /// <summary>
        /// Key for association lookups, which read the current value. Name and the DATA item names
        /// are formatted once at construction, so changing PortId later does not rename them.
        /// </summary>
        int _portId = 0;

        /// <summary>
        /// Set by LoadComplete and cleared by UnloadComplete. While set, CancelCarrier skips the
        /// access machine, and only while set does UnloadComplete post ready-to-unload to the
        /// transfer machine.
        /// </summary>
        bool _isLoaded = false;

        public E87LoadPort(int lpId)
        {
            // The module name must exist before the machines are built, because each one receives
            // it.
            _loadportModuleName = string.Format(LoadPortDefine.LOADPORT_NAME,LoadPortDefine.LP_MODULE,lpId);
            _portId = lpId;
            _transferStateMachine = new E87LoadportTransferStateMachine(_loadportModuleName, this);
            _transferStateMachine.Initialize();
            _carrierIdStateMachine = new E87CarrierIdStateMachine(_loadportModuleName, this);
            _carrierIdStateMachine.Initialize();
            _slotMapStateMachine = new E87CarrierSlotMapStateMachine(_loadportModuleName, this);
            _slotMapStateMachine.Initialize();
            _accessStateMachine = new E87CarrierAccessStateMachine(_loadportModuleName, this);
            _accessStateMachine.Initialize();

            // Subscribing after the machines exist lets the published getters read them from the
            // first query.
            Subscribe();
        }

        /// <summary>
        /// 订阅数据状态信息
        /// </summary>
        private void Subscribe()
        {
            // Each entry registers a getter that runs when the value is queried. An enum value
            // outside its defined set is published as an empty string instead of a number.
            DATA.Subscribe(string.Format(LoadPortDefine.STATE_TRANSFERSTATUS,LoadPortDefine.LP_MODULE, _portId), () => Enum.IsDefined(typeof(LoadPortTransferState), TransferState) ? TransferState.ToString() : string.Empty);
            // Published as a bool rather than the enum name, unlike the status items below.
            DATA.Subscribe(string.Format(LoadPortDefine.STATE_RESERVATIONSTATE,LoadPortDefine.LP_MODULE, _portId), () => ReservationState == LoadPortReservationState.Reserved);
            DATA.Subscribe(string.Format(LoadPortDefine.STATE_ACCESSSTATUS,LoadPortDefine.LP_MODULE,_portId), ()=> Enum.IsDefined(typeof(CarrierAccessingStatus), AccessStatus) ? AccessStatus.ToString() : string.Empty);
            DATA.Subscribe(string.Format(LoadPortDefine.STATE_SLOTMAPSTATUS,LoadPortDefine.LP_MODULE,_portId), ()=> Enum.IsDefined(typeof(SlotMapStatus), SlotMapStatus) ? SlotMapStatus.ToString() : string.Empty);
            DATA.Subscribe(string.Format(LoadPortDefine.STATE_CARRIERIDSTATUS,LoadPortDefine.LP_MODULE, _portId), ()=> Enum.IsDefined(typeof(CarrierIdStatus), CarrierIdStatus) ? CarrierIdStatus.ToString() : string.Empty);
        }
        #region 对外属性
        /// <summary>
        /// LoadPort的名称
        /// </summary>
        public string Name { get { return _loadportModuleName; } }

        /// <summary>
        /// LoadPort的位置Id
        /// </summary>
        public int PortId { get { return _portId; } set { _portId = value; } }

        /// <summary>
        /// loadport是否可以放CARRIER
        /// </summary>
        public AssociationState AssociationState { get { return string.IsNullOrEmpty(E87AssociateManager.Instance.LoadportHasAssociatedCarrier(_portId)) == true ? AssociationState.NotAssociated : AssociationState.Associated; } }
        /// <summary>
        /// loadport关联的Carrier
        /// </summary>
        public string AssociatedCarrierId { get { return E87AssociateManager.Instance.LoadportHasAssociatedCarrier(_portId); } }
        /// <summary>
        /// Reservation状态
        /// </summary>
        public LoadPortReservationState ReservationState { get { return _reservationState; } set { _reservationState = value; } }

        /// <summary>
        /// Loadport的传输状态
        /// </summary>
        public LoadPortTransferState TransferState { get { return _transferStateMachine.TransferState; } }

        /// <summary>
        /// Loadport的CarrierId读取状态
        /// </summary>
        public CarrierIdStatus CarrierIdStatus { get { return _carrierIdStateMachine.CarrierIdStatus; } }
        /// <summary>
        /// Loadport的Carrier的Slot读取状态
        /// </summary>
        public SlotMapStatus SlotMapStatus { get { return _slotMapStateMachine.SlotMapStatus; } }

        /// <summary>
        /// Loadport的Access状态
        /// </summary>
        public CarrierAccessingStatus AccessStatus { get { return _accessStateMachine.AccessStatus; } }

        /// <summary>
        /// 当前loadport中放置的晶圆列表
        /// </summary>
        public Dictionary<int, bool> SlotMapDic { get { return _slotMapDic; } set { _slotMapDic = value; } }

        /// <summary>
        /// 当前Loadport上的Carrier是在线需确认状态
        /// </summary>
        public bool IsPlacement { get { return _isPlacement; } }

        /// <summary>
        /// E87 Loadport是否是空闲的
        /// </summary>
        public bool IsIdle { get { return _isIdle; } }

        /// <summary>
        /// 放置的CarrierId,如果为空则没有AP没有提供CarrierId
        /// </summary>
        public string CarrierId { get { return _carrierId; } }

        
        /// <summary>
        /// 是否正在Load,是则直接通知loadport可以继续进行load操作
        /// </summary>
        public bool IsLoaded { get { return _isLoaded; } set { _isLoaded = value; } }
        #endregion

        #region 对Loadport操作的接口
         /// <summary>
        /// 对Loadport进行绑定,绑定成功则需要进行状态机的状态更新
        /// </summary>
        /// <param name="carrier"></param>
        /// <returns></returns>
        public bool Bind(E87Carrier carrier,out string reason)
        {
            // The carrier ID machine decides whether the bind is accepted and fills reason. Only
            // when it accepts are the slot map and access machines told and the port marked
            // Reserved, so a rejected bind leaves those untouched.
            bool res = _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.Bind, out reason,carrier);
            if (res)
            {
                _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.Bind, null);
                _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.Bind, null);
                _reservationState = LoadPortReservationState.Reserved;
            }
            return res;
        }

        public void CancelBind(string carrierId)
        {
            // Only a reserved port is released. On an unreserved port the call does nothing at
            // all, so the carrier is not destroyed either.
            if (_reservationState == LoadPortReservationState.Reserved)
            {
                _reservationState = LoadPortReservationState.NotReserved;
                DestroyCarrier(carrierId);
            }
        }

        public void DestroyCarrier(string carrierId)
        {
            // The port's link is dropped only if it points at this carrier, so destroying another
            // ID keeps the current association. The ID and slot map machines still get Destroy,
            // and the carrier is removed from the manager in every case.
            string associatedCarrierId = E87AssociateManager.Instance.LoadportHasAssociatedCarrier(_portId);
            if (carrierId == associatedCarrierId)
            {
                E87AssociateManager.Instance.RemoveLoadportAssociateCarrier(_portId);
            }

            _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.Destroy, null);
            _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.Destroy, null);

            E87CarrierManager.Instance.Remove(carrierId);
        }

        public bool ChangeServiceStatus(E87ServiceStatus serviceStatus,out string reason)
        {
            // Any value other than InService is sent as ServiceOut.
            if (serviceStatus == E87ServiceStatus.InService)
            {
                return _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.ServiceIn, out reason);
            }
            else
            {
                return _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.ServiceOut, out reason);
            }
        }

        public void ClearReserved()
        {
            // Unconditional; also called from CarrierArrive and OnLPHomed.
            _reservationState = LoadPortReservationState.NotReserved;
        }

        public void Reserved()
        {
            // Only NotReserved moves to Reserved; any other state is left as it is.
            if (_reservationState == LoadPortReservationState.NotReserved)
                _reservationState = LoadPortReservationState.Reserved;
        }


        public bool ProceedWithCarrier(E87Carrier carrier, out string reason)
        {
            reason = string.Empty;
            // Refused outright with a fixed reason unless the equipment reports auto mode.
            if (Singleton<SecGemApplication>.Instance.EquipmentCommand.CheckAuto() == false)
            {
                reason = SECSGEMCORE_CONSTANT.EQUIPMENT_NOT_AUTO_STATUS;
                return false;
            }

            //当前惟独还没有完整，继续判断是否已经验证完成了
            if (CarrierIdStatus != CarrierIdStatus.IdVerificationOk)
            {
                // This is read before posting ProceedWithCarrier, because posting can change the
                // status this check depends on.
                bool carrierIdReading = (_carrierIdStateMachine.CarrierIdStatus == CarrierIdStatus.WaitingForHost);
                bool sendRes = _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.ProceedWithCarrier, out reason,  carrier);
                // Both values are already computed, so the post has happened whatever this test
                // gives. Host data is applied only when four things hold: the machine was waiting
                // for the host, it accepted the post, the host's carrier is the one read on this
                // port, and the host's data is initialized. The slot map machine is then told to
                // proceed.
                if(carrierIdReading & sendRes)
                {
                    E87Carrier localCarrier = Singleton<E87CarrierManager>.Instance.GetCarrier(CarrierId);
                    if(localCarrier != null && carrier.ObjectId == CarrierId && carrier.IsInit == true )
                    {
                        localCarrier.Clone(carrier);
                        this._slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.ProceedWithCarrier, null);
                    }
                    else
                    {
                        // Only logged; the return value below still follows sendRes alone.
                        string localCarrierResult = (localCarrier == null) ? "localCarrier nullptr" : $"{carrier.ObjectId} exist {carrier.IsInit}";
                        HsmsLogMamager.Instance.Error("获取到的无效的Carier" + localCarrierResult + ".External/Send");
                    }

                }
                else
                {
                    string invalid_reason = $"{carrierIdReading} exist {sendRes}";
                    HsmsLogMamager.Instance.Error("获取到的无效的Carier" + invalid_reason + ".External/Send");
                }
                // Reports only whether the ID machine accepted ProceedWithCarrier, not whether
                // carrier data reached the local record.
                return sendRes;
            }
            else
            {
                //已经确认完成编码信息
                if (SlotMapStatus == SlotMapStatus.VerificationOk)
                {
                    // ID and slot map are both verified, so the carrier may simply proceed.
                    return true;
                }
                else
                {
                    //读码完成但是没有验证SlotMap信息应该怎么做
                    E87Carrier localCarrier = Singleton<E87CarrierManager>.Instance.GetCarrier(CarrierId);
                    // Each of the three checks below stops with a reason: no local record for the
                    // read ID, the host naming a carrier other than the one read, or neither side
                    // holding initialized data.
                    if (localCarrier == null)
                    {
                        reason = $"CarrierID {CarrierId} not exist";
                        return false;
                    }
                    if (carrier.ObjectId != CarrierId)
                    {
                        reason =  $"Carrier {carrier.ObjectId} not equal with loadport readId: {CarrierId}.External/Send";
                        return false;
                    }

                    if (localCarrier.IsInit == false && carrier.IsInit == false)
                    {
                        reason = $"CarrierID {CarrierId} cannot find in Search result,Please Read it from host";
                        return false;
                    }
                    //IsInit 复制一份过去
                    if (carrier.IsInit)
                    {
                        // Initialized host data is handed to the local record through Clone;
                        // uninitialized host data is ignored and the local record is used as is.
                        localCarrier.Clone(carrier);
                    }
                    //ProcessResultID 做人校验
                    if(_isSlotmapRead == false )
                    {
                        // No map has been read yet, so the slot map machine is asked to proceed
                        // and its answer and reason are returned.
                        return _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.ProceedWithCarrier, out reason, null);
                    }
                    else
                    {
                        //如果已经读取了,那么需要进行一次Slotmap匹配工作,然后就认为验证完成了
                        CreateProcessJobMapping(localCarrier,_slotmapResult);
                        // The map came earlier through MappingComplete, so matching runs now from
                        // _slotmapResult. True is returned whatever the match gives; the outcome
                        // goes to the slot map machine instead.
                        return true;
                    }

                }
            }
        }

        public bool CancelCarrier(string carrierId,out string reason)
        {
            reason = string.Empty;
            // Every machine is told to cancel except access once a load has completed. Post
            // results are ignored, so the method always returns true with an empty reason.
            _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.CancelCarrier, null);
            _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.CancelCarrier, null);
            if (_isLoaded == false)
            {
                _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.CancelCarrier, null);
            }
            _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.CancelCarrier, null);

            return true;
        }

        public bool ChangeAccess(LoadPortAccessMode accessMode, out string reason)
        {
            reason = string.Empty;
            // A port currently InAccess refuses any mode change.
            if (AccessStatus == CarrierAccessingStatus.InAccess)
            {
                reason = Name + "loadport is InAccess status,can not change access model ";
                return false;
            }

            string registerParam = LoadPortDefine.LP_PARAM_AUTOONLY;
            // The auto-only setting must both exist and be true. A missing item is refused with
            // the same message as a false one.
            if (SC.ContainsItem(registerParam))
            {
                bool auto = SC.GetValue<bool>(registerParam);
                if (auto == false)
                {
                    reason = Name + "can not change access,config value auto is false";
                    return false;
                }
            }
            else
            {
                reason = Name + "can not change access,config value auto is false";
                return false;
            }

            // Only the stored mode changes; no state machine or hardware module is told here.
            AccessMode = accessMode;
            return true;
        }

        /// <summary>
        /// The access mode last accepted by ChangeAccess
        /// </summary>
        public LoadPortAccessMode AccessMode { get; private set; }
        #endregion

        #region 读码操作
        /// <summary>
        /// 读取RFID,需要调用Loadport模块的读取函数进行读取数据
        /// </summary>
        public string ReadRfid(out string reason,int timeout = 0)
        {
            DateTime orginTime = DateTime.Now;
            // Looks up the hardware load port by Name and returns whatever tag and reason its
            // ReadCarrierTag gives.
            LoadPort.GetLoadPort(Name).ReadCarrierTag(out string tag, out reason);
            return tag;
        }

        /// <summary>
        /// 写入RFID,需要调用Loadport模块的函数进行进行写入数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool WriteRfid(string data,out string reason)
        {
            reason = string.Empty;
            // The write's outcome is not examined here; true with an empty reason is returned once
            // WriteCarrierTag returns.
            LoadPort.GetLoadPort(Name).WriteCarrierTag(data);
            return true;
        }
        #endregion

        #region ReadSlotMap,slot,load,unload
        public void Load()
        {
            // Only forwards to the hardware module. E87 state is updated by callbacks such as
            // LoadStart and LoadComplete, not by this call.
            LoadPort.GetLoadPort(Name).Load();
        }



        public void UnLoad()
        {
            LoadPort.GetLoadPort(Name).Unload();
        }


        #endregion


        #region Hadnle PortService Interface
        /// <summary>
        /// 当LoadportSturb模块发送Carrier到达的消息的时候
        /// </summary>
        public void CarrierArrive()
        {
            // Sets the arrived flag that CarrerRemove tests and the placement flag, drops any
            // reservation, then posts ready-to-load/transfer-blocked to the transfer machine.
            _isCarrierArrive = true;
            _isPlacement = true;
            ClearReserved();
            _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.ReadyToLoad_TransferBlock);
        }

        /// <summary>
        /// 当LoadportSturb模块发送Carrier out 的消息的时候
        /// </summary>
        /// <param name="carrierID">传出的carrierID</param>
        public void CarrerRemove(string carrierID)
        {
            // Carrier-level machines and registries are cleaned only after a recorded arrival. A
            // removal without one still resets placement, the transfer machine and the stored ID.
            if(_isCarrierArrive == true)
            {
                _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.CarrierRemoved, null);
                _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.CarrierRemoved,null);
                _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.CarrierRemoved, null);

                // The port's link is dropped whichever carrier it points to, while the manager
                // removes the ID the caller passed.
                E87AssociateManager.Instance.RemoveLoadportAssociateCarrier(_portId);

                E87CarrierManager.Instance.Remove(carrierID);
            }

            // Placement is cleared before the transfer machine is told, because its handler reads
            // it on the machine's own thread.
            _isPlacement = false;
            _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.FSM_Timeout, null);
            _isCarrierArrive = false;
            _carrierId = "";
        }

        /// <summary>
        /// 当loadport读取到CarrierId的时候执行的操作，需要比较是否是新的carrier
        /// </summary>
        /// <param name="carrierID">Load到的carrierid</param>
        public void CarrierIDReadSuccess(string carrierID)
        {
            // Stored before any check, so CreateProcessJobMapping later finds jobs by this ID even
            // when the read is reported as a check failure.
            _carrierId = carrierID;
            var carrierManager = E87CarrierManager.Instance;
            var associateManager = E87AssociateManager.Instance;

            // For a known carrier, links to any other port are dropped first; then a port linked
            // to a different carrier fails the read, and only a matching link counts as verified.
            // The port is linked to the read carrier before the id machine is told, because its
            // handler reports and records the port's carrier on the machine's own thread.
            if (carrierManager.IsCarrierRegistered(carrierID))
            {
                //处理一般的情况,entrance or validation
                if (associateManager.CarrierHasBeenAssociatedLoadPort(carrierID) != this._portId)
                {
                    //处理Carrier曾经上过其他给的清理 all record 
                    associateManager.RemoveCarrierAssociate(carrierID);
                }

                // Example: C1 is registered and port 2 is linked to C0. C0's link and record are
                // dropped, C1 is linked to port 2, and the read is reported as
                // IdReadSuccessCheckFail. If port 2 were already linked to C1, the result would be
                // VerficationOk.
                string loadportAssociateCarrier = associateManager.LoadportHasAssociatedCarrier(_portId);
                if (loadportAssociateCarrier != carrierID)
                {
                    //处理Loadport曾经上过其他的Carrier的清理工作condition,需要把原来的let go 掉
                    associateManager.RemoveLoadportAssociateCarrier(_portId);
                    carrierManager.Remove(loadportAssociateCarrier);
                    associateManager.Associate(carrierID, _portId);

                    _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.IdReadSuccessCheckFail, null);
                }
                else
                {
                    _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.VerficationOk, null);
                }

            }
            else
            {
                //处理Loadport曾经上过other condition
                string loadportAssociateCarrier = associateManager.LoadportHasAssociatedCarrier(_portId);
                // An unregistered carrier on a port that still holds a link replaces the link and
                // counts as a check failure. On a free port it is linked and reported as a plain
                // IdReadSuccess.
                if (!String.IsNullOrEmpty(loadportAssociateCarrier))
                {
                    associateManager.RemoveLoadportAssociateCarrier(_portId);
                    associateManager.Associate(carrierID, _portId);
                    _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.IdReadSuccessCheckFail, null);
                }
                else
                {
                    //处理新Carrier
                    associateManager.Associate(carrierID, _portId);
                    _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.IdReadSuccess);
                }
            }

            //Association
            associateManager.Associate(carrierID, _portId);

            // The slot map and access machines hear of the read whatever the ID check concluded.
            _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.ReadIdSuccess, null);
            _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.IdReadSuccess, null);

            _isCarrierReaded = true;
        }

        /// <summary>
        /// loadport读取CarrierId失败
        /// </summary>
        public void CarrierIDReadFail()
        {
            // Only the ID machine is told; the stored ID, flags and associations are left as they
            // are.
            _carrierIdStateMachine.CheckToPostMessage((int)E87CarrierIdStateMsg.CarrierIdReadFail);
        }

        /// <summary>
        /// 当从loadport模块收到 Slotmap读取和验证完成的情况下的消息的时候.Does the result match the pre-registered SlotMap.
        /// </summary>
        /// <param name="carrierID">传过来的CarrierId</param>
        /// <param name="slotmap">传过来的SlotMap字串,传过来的slotmap=ABCD</param>
        public void MappingComplete(string carrierID, string slotmap)
        {
            // Looked up by the ID the module passed, not by _carrierId.
            E87Carrier carrier = E87CarrierManager.Instance.GetCarrier(carrierID);
            // The map is stored and marked read first, so ProceedWithCarrier can run the match
            // from the stored result, also when the host's slot data comes after the read.
            _slotmapResult = slotmap;
            _isSlotmapRead = true;
            // Without initialized host data and a slot map there is nothing to compare, so
            // verification fails with the port's map and a reason. Because the map stays stored,
            // ProceedWithCarrier can run the match once host data arrives.
            if (carrier == null || carrier.IsInit == false || carrier.SlotMap == null)
            {
                string reason = $"CarrierID {carrierID} cannot find in Search result,Please Read it from host";
                Aitex.Core.RT.Log.LOG.Error(reason);
                _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.SlotMapVerficationFail, new object[] {slotmap,reason});
                return;
            }
            CreateProcessJobMapping(carrier,slotmap);
            
           
        }

        /// <summary>
        /// Last map string from MappingComplete. UnloadComplete clears _isSlotmapRead but not this
        /// string, so the flag decides whether it is used.
        /// </summary>
        string _slotmapResult;
        /// <summary>
        /// Builds the expected map from the carrier's SlotMap, records per-slot presence in
        /// _slotMapDic, and compares the result with the port's map. A match is reported as
        /// verified and pushed to process and control jobs; a mismatch is reported as a
        /// verification failure.
        /// </summary>
        private void CreateProcessJobMapping(E87Carrier carrier, string slotmap)
        {
            string verification = string.Empty;
            // One character is built per slot, with slot index i starting at 0 for slot 1, so
            // slotmap must list the slots in the same order and length to match.
            for (int i = 0; i < carrier.SlotMap.Count; ++i)
            {
                SlotSubstrateStatus ss = carrier.SlotMap[i];
                // Empty and Undefined count as unoccupied, and any other status counts as
                // occupied. Example: [Empty, any other status, Undefined] gives VERIFY_NONE,
                // VERIFY_PLCACEMENT, VERIFY_NONE and _slotMapDic {1:false, 2:true, 3:false}.
                if (ss == SlotSubstrateStatus.Empty || ss == SlotSubstrateStatus.Undefined)
                {
                    verification += SECSGEMCORE_CONSTANT.VERIFY_NONE;
                    // Keyed by slot number; a second match on the same port overwrites the entry.
                    _slotMapDic[i + 1] = false;
                }
                else
                {
                    verification += SECSGEMCORE_CONSTANT.VERIFY_PLCACEMENT;
                    _slotMapDic[i + 1] = true;
                }
            }

            // Exact string equality, so a different length or any single differing slot fails the
            // whole map.
            if( verification == slotmap)
            {
                _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.SlotMapVerificationOk, null);

                // Jobs are found by _carrierId, the last ID read on this port, not by
                // carrier.ObjectId.
                List<E40ProcessJob> processJobrjs = Singleton<E40ProcessJobManager>.Instance.GetProcessJobByCarrier(_carrierId);
                if (processJobrjs == null)
                {
                    //如果一个carrier没有ProcessJob,那么可以直接放行,允许CarrierAccess
                    return;
                }
                else
                {
                    foreach (E40ProcessJob pj in processJobrjs)
                    {
                        //仅仅根据relayout的选择进行处理进行处理
                        List<int> invalidSortId = pj.CarrierSlots[0].Slots;
                        // Only the first CarrierSlots entry of each job is used. Its slots go to
                        // the equipment only when SlotMapUtil.CheckSlot accepts them against
                        // _slotMapDic; otherwise an error is logged and the loop moves on to the
                        // next job.
                        if( SlotMapUtil.CheckSlot(invalidSortId, _slotMapDic) )
                        {
                            Singleton<SecGemApplication>.Instance.EquipmentCommand.UpdateProcessJobCarrierSlot(pj.ObjId, Name, invalidSortId);
                        }
                        else
                        {
                            HsmsLogMamager.Instance.Error($"ProcessJob {pj.ObjId} require invalid slot");
                        }
                    }
                    //处理关联的要求maps
                    string controlJobId =  Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJByCarrierId(_carrierId);
                    // The carrier's control job, if one exists, is pointed at this port after all
                    // its process jobs are handled.
                    if(!string.IsNullOrEmpty(controlJobId))
                    {
                        Singleton<SecGemApplication>.Instance.EquipmentCommand.UpdateControlJobModule(controlJobId,Name);
                    }

                }

            }
            else
            {
                // Def is the map the port reported and Cur the one built from the carrier's slot
                // map.
                string reason = $"Loadport slot map not same with the carrier slot map, Def {slotmap} Cur {verification}.External/Send";
                _slotMapStateMachine.CheckToPostMessage((int)E87CarrierSlotMapMsg.SlotMapVerficationFail, new object[] { slotmap, reason });
            }
        }


        public void LoadportError(string errorcode)
        {
        }


        /// <summary>
        /// Loading开始时更新Access状态
        /// </summary>
        public void LoadStart()
        {
            // Only the access machine is told that loading started.
            _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.LoadStart, null);
        }

        public void UnLoadStart()
        {
        }


        /// <summary>
        /// Loading完成
        /// </summary>
        public void LoadComplete()
        {
            // Only the flag changes here; UnloadComplete and CancelCarrier read it later.
            this._isLoaded = true;
        }

        public void UnloadComplete()
        {
            // Ready-to-unload is posted only after a recorded load. The slot map flag, access
            // machine and per-slot map are reset on every unload.
            if(_isLoaded == true)
            {
                _transferStateMachine.CheckToPostMessage((int)E87LPTransferStateMsg.TransferBlock_ReadyToUnload, null);
                _isLoaded = false;
            }
            _isSlotmapRead = false;
            _accessStateMachine.CheckToPostMessage((int)E87CarrierAccessMsg.UnLoadComplete, null);
            _slotMapDic.Clear();
        }


        public void OnLPHomed()
        {
            // Homing marks the port idle and drops any reservation.
            _isIdle = true;
            ClearReserved();
        }

        public void OnE84HandoffStart(bool isload)
        {
            // Only logged; the handoff start and end change no E87 state.
            HsmsLogMamager.Instance.Info($"has send e84 communication request {isload}");
        }

        public void OnE84HandoffComplete(bool isload)
        {
            HsmsLogMamager.Instance.Info($"has send e84 communication request {isload}");
        }
        #endregion
    }
}
