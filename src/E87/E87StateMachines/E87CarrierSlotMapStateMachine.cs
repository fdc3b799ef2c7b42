/*
 * Tracks slot map verification for the carrier at one load port, using a framework state machine
 * whose states come from E87CarrierSlotMapStatus. The constructor maps the states, and Init builds
 * the transition table and event registrations and marks the machine running. Start messages move
 * NoState to NotRead. From NotRead, a failed verification leads to waiting for the host, a
 * successful one to verified, and a cancel to failed; a later host verification completes the
 * WaitingForHost case. Actions notify the host through EV.Notify and store the status in the
 * shared E87CarrierManager under the port's current carrier and port id.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Aitex.Core.Utilities;
using MECF.Framework.Common.Equipment;
using SecsGem.Core.Application.E87.EnumData;
using System;

namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public class E87CarrierSlotMapStateMachine : Entity, IEntity
    {
        #region No Topic State + No Topic Event

        /// <summary>
        /// State Verification Fail
        /// </summary>
        private const string sVF = "SlotMapVerificationFail";

        /// <summary>
        /// State Waiting For Host
        /// </summary>
        private const string sWFH = "SlotMapWaitingForHost";

        /// <summary>
        /// Event Not Read Verification OK
        /// </summary>
        private const string eNV = "SlotMapNotReadVerficationOK";

        /// <summary>
        /// Event Carrier Not Notified
        /// </summary>
        private const string eCNN = "SlotMapNotReadVerficationOK";

        #endregion

        #region Members and Properties

        /// <summary>
        /// 状态机的名称
        /// </summary>
        private string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// PortId, AssociatedCarrierId, Name and Load are all taken from the port when an action
        /// runs, so every report and update follows the carrier bound to the port when the message
        /// is handled.
        /// </summary>
        private E87LoadPort _loadPort;

        /// <summary>
        /// 当前的slotmap状态
        /// </summary>
        public SlotMapStatus SlotMapStatus => (SlotMapStatus)fsm.State;

        #endregion

        public E87CarrierSlotMapStateMachine(string name, E87LoadPort loadPort)
        {
            _name = name;
            _loadPort = loadPort;
            // The suffix "_E87_SlotMap_FSM" keeps this FSM's name apart from the access machine's,
            // even when both are built from the same base name.
            fsm = new StateMachine(name + "_E87_SlotMap_FSM", 99, 500);

            //Init the states of stm
            EnumLoop<E87CarrierSlotMapStatus>.ForEach(CreateState);
        }

        protected override bool Init()
        {
            // Transitions are registered first and triggers second, and Running is set only after
            // both are in place.
            InitStateTransitions();
            InitStateTriggers();

            Running = true;
            return true;
        }

        /// <summary>
        /// 初始化状态转换
        /// </summary>
        private void InitStateTransitions()
        {
            // Bind, ReserverAtPort, CarrierNotification and ReadIdSuccess each move NoState to
            // NotRead via ToNotRead. Only the first to arrive is accepted, since NotRead has no
            // transition for these messages.
            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NoState,
                E87CarrierSlotMapMsg.Bind,
                ToNotRead,
                E87CarrierSlotMapStatus.NotRead);

            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NoState,
                E87CarrierSlotMapMsg.ReserverAtPort,
                ToNotRead,
                E87CarrierSlotMapStatus.NotRead);

            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NoState,
                E87CarrierSlotMapMsg.CarrierNotification,
                ToNotRead,
                E87CarrierSlotMapStatus.NotRead);

            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NoState,
                E87CarrierSlotMapMsg.ReadIdSuccess,
                ToNotRead,
                E87CarrierSlotMapStatus.NotRead);

            // ProceedWithCarrier keeps the state at NotRead and only asks the load port to load,
            // so it can be accepted repeatedly while the map is unread.
            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NotRead,
                E87CarrierSlotMapMsg.ProceedWithCarrier,
                ProceedCarrier,
                E87CarrierSlotMapStatus.NotRead);

            // The outcome from NotRead is chosen by the message. For example, NotRead +
            // SlotMapVerficationFail with a reason and a detail goes to WaitingForHost.
            // SlotMapVerificationOk goes straight to VerificationOk, and CancelCarrier ends in
            // VerificationFailed.
            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NotRead,
                E87CarrierSlotMapMsg.SlotMapVerficationFail,
                VerificationFail,
                E87CarrierSlotMapStatus.WaitingForHost);

            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NotRead,
                E87CarrierSlotMapMsg.SlotMapVerificationOk,
                VerificationOK,
                E87CarrierSlotMapStatus.VerificationOk);

            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapStatus.NotRead,
                E87CarrierSlotMapMsg.CancelCarrier,
                CancelCarrier,
                E87CarrierSlotMapStatus.VerificationFailed);

            // Destroy is accepted only in NotRead. CarrierRemoved, registered for all states, is
            // the only way back to NoState from WaitingForHost, VerificationOk or
            // VerificationFailed.
            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
               E87CarrierSlotMapStatus.NotRead,
               E87CarrierSlotMapMsg.Destroy,
               DestroyState,
               E87CarrierSlotMapStatus.NoState);

            // Apart from CarrierRemoved, WaitingForHost accepts only SlotMapVerificationOk. It
            // reports through ProceedCarrierComplete, whose payload differs from the one
            // VerificationOK sends from NotRead.
            Transition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
               E87CarrierSlotMapStatus.WaitingForHost,
               E87CarrierSlotMapMsg.SlotMapVerificationOk,
               ProceedCarrierComplete,
               E87CarrierSlotMapStatus.VerificationOk);

            AnyStateTransition<E87CarrierSlotMapStatus, E87CarrierSlotMapMsg>(
                E87CarrierSlotMapMsg.CarrierRemoved,
                DestroyState,
                E87CarrierSlotMapStatus.NoState);
        }

        /// <summary>
        /// 初始化状态触发的方式
        /// </summary>
        private void InitStateTriggers()
        {
            // Each item is registered under the E87Service module with an SLM_ event name and one
            // of the local constants. These event names are the same ones the actions pass to
            // EV.Notify.
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.SLM_VerificationOk, eNV));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.SLM_VerificationOk, eCNN));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.SLM_CarrierCancel, sVF));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.SLM_WaitingForHost, sWFH));
        }

        /// <summary>
        /// 创建状态时，通知LoadPort进行Load
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CreateState(object[] arg)
        {
            // Makes the same Load call as ProceedCarrier. This object[] overload is separate from
            // the enum CreateState used by the constructor, and C# picks between them by the
            // expected delegate type.
            _loadPort.Load();
            return true;
        }

        /// <summary>
        /// 进入NotRead状态时，刷新Carrier的SlotMap状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ToNotRead(object[] arg)
        {
            // Sets the manager's slot map value for the current carrier to the literal 0, on each
            // of the four start transitions.
            Singleton<E87CarrierManager>.Instance.UpdateCarrierSlotMap(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            0);
            return true;
        }

        /// <summary>
        /// 在State = NR 时，收到Proceed with Carrier，通知LoadPort进行Load
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ProceedCarrier(object[] arg)
        {
            _loadPort.Load();
            return true;
        }

        /// <summary>
        /// 在NR 的状态收到 Cancel Carrier 的时候，直接回报HOST
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CancelCarrier(object[] arg)
        {
            // SlotMapStatus here names the enum type rather than this class's property of the same
            // name, because C# resolves the member access to the enum. CARRIER_NAME takes the load
            // port's Name, and CARRIER_ID_STATUS is the literal 3.
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>
            {
                [E87Service.PORT_ID] = _loadPort.PortId,
                [E87Service.CARRIER_ID] = _loadPort.AssociatedCarrierId,
                [E87Service.CARRIER_NAME] = _loadPort.Name,
                [E87Service.CARRIER_ID_STATUS] = 3,
                [E87Service.CARRIER_SLOTMAP_STATUS] = (int)SlotMapStatus.VerificationFailed
            };
            // Reports SLM_CarrierCancel and then records VerificationFailed in the manager,
            // matching the VerificationFailed target state of this transition.
            EV.Notify(E87Service.SLM_CarrierCancel, valuePairs);

            Singleton<E87CarrierManager>.Instance.UpdateCarrierSlotMap(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            (int)SlotMapStatus.VerificationFailed);
            return true;
        }

        /// <summary>
        /// 在NR 的状态进行 VerificationOK 的时候，回报HOST并刷入状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerificationOK(object[] arg)
        {
            // The payload has the same shape as CancelCarrier's, but CARRIER_ID_STATUS is the
            // literal 1 and the slot map status is VerificationOk.
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>
            {
                [E87Service.PORT_ID] = _loadPort.PortId,
                [E87Service.CARRIER_ID] = _loadPort.AssociatedCarrierId,
                [E87Service.CARRIER_NAME] = _loadPort.Name,
                [E87Service.CARRIER_ID_STATUS] = 1,
                [E87Service.CARRIER_SLOTMAP_STATUS] = (int)SlotMapStatus.VerificationOk
            };
            EV.Notify(E87Service.SLM_VerificationOk, valuePairs);

            Singleton<E87CarrierManager>.Instance.UpdateCarrierSlotMap(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            (int)SlotMapStatus.VerificationOk);
            return true;
        }

        /// <summary>
        /// 在WFH 的状态进行 VerificationOK 的时候，回报HOST并刷入状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ProceedCarrierComplete(object[] arg)
        {
            // Unlike VerificationOK, this payload has no CARRIER_ID_STATUS entry, so the host
            // receives only the port, carrier id, name and slot map status.
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>
            {
                [E87Service.PORT_ID] = _loadPort.PortId,
                [E87Service.CARRIER_ID] = _loadPort.AssociatedCarrierId,
                [E87Service.CARRIER_NAME] = _loadPort.Name,
                [E87Service.CARRIER_SLOTMAP_STATUS] = (int)SlotMapStatus.VerificationOk
            };
            EV.Notify(E87Service.SLM_VerificationOk, valuePairs);

            Singleton<E87CarrierManager>.Instance.UpdateCarrierSlotMap(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            (int)SlotMapStatus.VerificationOk);
            return true;
        }

        /// <summary>
        /// Verification Fail 时，带上原因和详细信息回报HOST，并刷入WaitingForHost状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerificationFail(object[] arg)
        {
            // Expects exactly two arguments, a reason and a detail. With null, none or any other
            // count, it returns true without notifying the host or updating the manager.
            if (arg == null || arg.Length != 2)
            {
                return true;
            }

            // ToString is called on both elements, so a null element throws
            // NullReferenceException. For example, arguments ("Mismatch", 5) become the strings
            // "Mismatch" and "5".
            string normalStr = arg[0].ToString();
            string detailStr = arg[1].ToString();
            // The slot map status is sent and stored as the literal 1 rather than an enum value.
            // The event goes out as SLM_WaitingForHost, matching the WaitingForHost target state.
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>
            {
                [E87Service.PORT_ID] = _loadPort.PortId,
                [E87Service.CARRIER_ID] = _loadPort.AssociatedCarrierId,
                [E87Service.CARRIER_REASON_INFO] = normalStr,
                [E87Service.CARRIER_DETAIL_INFO] = detailStr,
                [E87Service.CARRIER_SLOTMAP_STATUS] = 1
            };
            EV.Notify(E87Service.SLM_WaitingForHost, valuePairs);

            Singleton<E87CarrierManager>.Instance.UpdateCarrierSlotMap(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            1);
            return true;
        }

        /// <summary>
        /// Does no work, so moving to NoState leaves the manager's slot map value as it was.
        /// </summary>
        private bool DestroyState(object[] arg)
        {
            return true;
        }

        #region FSM Helpers

        /// <summary>
        /// 同 向FSM 传递消息，先判断 Transition 确实在FSM 中存在
        /// </summary>
        /// <param name="msg"> the msg</param>
        /// <param name="args"> the variable length of parameters</param>
        /// <returns></returns>
        public bool CheckToPostMessage(int msg, params object[] args)
        {
            //CheckState Before Post
            if (fsm.FindTransition(fsm.State, msg))
            {
                // The message is posted only when the current state has a transition for it. Any
                // message outside the table, such as SlotMapVerificationOk while in
                // VerificationOk, is refused and logged below.
                fsm.PostMsg(msg, args);
                return true;
            }

            // The log entry names the machine, its current state as E87CarrierSlotMapStatus and
            // the message as E87CarrierSlotMapMsg.
            LOG.Write(eEvent.ERR_SECS,
                        ModuleName.System,
                        string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87CarrierSlotMapStatus)fsm.State,
                                                (E87CarrierSlotMapMsg)msg));
            return false;
        }

        /// <summary>
        /// 判断 当前的状态 是否能通过当前消息进行状态变迁 
        /// </summary>
        /// <param name="msg"> the msg sent to the FSM</param>
        /// <param name="reason"> the reason explansion for the false transition</param>
        /// <param name="args"> the variant length argument list</param>
        /// <returns></returns>
        public bool CheckToPostMessage(int msg, out string reason, params object[] args)
        {
            // reason stays OK on success; on refusal it becomes the same text that is logged.
            reason = E87Service.OK;
            //这层用于做纠错，每个Post消息都要先判断FSM的状态
            if (fsm.FindTransition(fsm.State, msg))
            {
                fsm.PostMsg(msg, args);
                return true;
            }

            reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87CarrierSlotMapStatus)fsm.State,
                                                (E87CarrierSlotMapMsg)msg);
            LOG.Write(eEvent.ERR_SECS,
                        ModuleName.System,
                        reason);
            return false;
        }

        /// <summary>
        ///  对 FSM 进入某一个状态的条件进行判断  
        /// </summary>
        /// <param name="msg"> the msg sent to the FSM</param>
        /// <param name="reason"> the reason explansion for the false transition</param>
        /// <param name="args"> the variant length argument list</param>
        /// <returns></returns>
        public bool Check(int msg, out string reason, params object[] args)
        {
            //这层用于做纠错，每个Post消息都要先判断FSM的状态
            if (!fsm.FindTransition(fsm.State, msg))
            {
                // Check gives the same verdict and refusal text as CheckToPostMessage, but posts
                // nothing and writes no log; args is not used.
                reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                    Name,
                                                   (E87CarrierSlotMapStatus)fsm.State,
                                                   (E87CarrierSlotMapMsg)msg);
                return false;
            }

            reason = E87Service.OK;
            return true;
        }

        private void CreateState(E87CarrierSlotMapStatus state)
        {
            // Registers each enum value's integer as a state id, with its name as the label.
            fsm.MapState((int)state, state.ToString());
        }

        #endregion 
    }
}
