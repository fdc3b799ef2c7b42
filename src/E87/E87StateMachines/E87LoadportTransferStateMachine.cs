/*
 * Drives the transfer state of one load port and reports each step to the host as an
 * LPT_NotifyState event carrying the port id and state number. The in/out-of-service choice lives
 * in _inService, which is read from system config at construction and written back when the mode
 * changes. Several transitions are registered against FSM_MSG.NONE and keep the current state.
 * Their actions inspect the port and post the next message themselves, walking from NoState
 * through IN_SERVICE and TRANSFER_READY to READY_TO_LOAD or READY_TO_UNLOAD by idleness and
 * placement. ServiceOut, Destroy and FSM_Timeout apply from any state.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Core.Utilities;
using MECF.Framework.Common.Equipment;
using SecsGem.Core.Application.E87.EnumData;
using System;

namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public class E87LoadportTransferStateMachine : Entity, IEntity
    {
        #region No Topic State + No Topic Event

        /// <summary>
        /// Transfer State Changed
        /// </summary>
        private const string nS_RC = "LoadPortTransferStateChanged";

        /// <summary>
        /// State Ready To Unload
        /// </summary>
        private const string nS_RL = "LoadPortReadyToUnload";

        #endregion

        #region Members and Properties

        /// <summary>
        /// 状态机的名称
        /// </summary>
        private string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// This port supplies IsPlacement, IsIdle, PortId and CarrierId, and every check reads the
        /// value live when its action runs.
        /// </summary>
        private E87LoadPort _loadportModule;

        /// <summary>
        /// Holds the service mode. It is set from config in the constructor, and afterwards only to
        /// IN_SERVICE or OUT_OF_SERVICE by ToServiceIn and ToServiceOff. CheckServiceMode reads it
        /// to choose between ServiceIn and ServiceOut.
        /// </summary>
        private E87LPTransferState _inService;

        /// <summary>
        /// 当前So 的状态
        /// </summary>
        public LoadPortTransferState TransferState => (LoadPortTransferState)fsm.State;

        #endregion

        public E87LoadportTransferStateMachine(string name, E87LoadPort loadPort)
        {
            // _name must be assigned before the config lookup below, because the key is built from
            // the Name property and would otherwise lack the port's name.
            _name = name;
            _loadportModule = loadPort;

            // The key is ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode". For a
            // machine named "LP1", that is the module name followed by "LP1_ServiceMode". If the
            // key is absent, the port starts OUT_OF_SERVICE; if it is present, its int is cast
            // straight to E87LPTransferState.
            _inService = SC.ContainsItem(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode")
                                                ? (E87LPTransferState)SC.GetValue<int>(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode")
                                                : E87LPTransferState.OUT_OF_SERVICE;

            // The suffix "_E87_LPT_FSM" keeps this FSM's name apart from the other E87 machines
            // built for the same port.
            fsm = new StateMachine(name + "_E87_LPT_FSM", 99, 500);

            EnumLoop<E87LPTransferState>.ForEach(CreateState);
        }

        /// <summary>
        /// 初始化状态机，绑定状态Transition Map,以及事件触发的方式
        /// </summary>
        /// <returns></returns>
        protected override bool Init()
        {
            InitStateTransitions();
            InitStateTriggers();

            Running = true;
            return true;
        }

        /// <summary>
        /// 初始化状态转换（依Port状态自动变换状态）
        /// </summary>
        private void InitStateTransitions()
        {
            // This FSM_MSG.NONE entry keeps the machine in NoState and runs CheckServiceMode,
            // which posts ServiceIn or ServiceOut to leave it. The IN_SERVICE and TRANSFER_READY
            // NONE entries below follow the same pattern.
            Transition<E87LPTransferState, FSM_MSG>(
                E87LPTransferState.NoState,
                FSM_MSG.NONE,
                CheckServiceMode,
                E87LPTransferState.NoState);

            // ServiceIn is accepted only from NoState and OUT_OF_SERVICE. Sent in any other state,
            // it is refused and logged by CheckToPostMessage.
            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.NoState,
                E87LPTransferStateMsg.ServiceIn,
                ToServiceIn,
                E87LPTransferState.IN_SERVICE);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.OUT_OF_SERVICE,
                E87LPTransferStateMsg.ServiceIn,
                ToServiceIn,
                E87LPTransferState.IN_SERVICE);

            // Example walk: in IN_SERVICE with the port idle, AtServiceInCheckIdle posts
            // Inservice_TransferReady and the machine moves to TRANSFER_READY. With the port busy,
            // it posts Inservice_TransferBlock and the machine moves to TRANSFER_BLOCKED.
            Transition<E87LPTransferState, FSM_MSG>(
                E87LPTransferState.IN_SERVICE,
                FSM_MSG.NONE,
                AtServiceInCheckIdle,
                E87LPTransferState.IN_SERVICE);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.IN_SERVICE,
                E87LPTransferStateMsg.Inservice_TransferBlock,
                AtTransferBlocked,
                E87LPTransferState.TRANSFER_BLOCKED);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.IN_SERVICE,
                E87LPTransferStateMsg.Inservice_TransferReady,
                AtTransferReady,
                E87LPTransferState.TRANSFER_READY);

            // In TRANSFER_READY, AtTransferReadyCheckPort sends a placed carrier to
            // READY_TO_UNLOAD and an empty port to READY_TO_LOAD.
            Transition<E87LPTransferState, FSM_MSG>(
                E87LPTransferState.TRANSFER_READY,
                FSM_MSG.NONE,
                AtTransferReadyCheckPort,
                E87LPTransferState.TRANSFER_READY);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.TRANSFER_READY,
                E87LPTransferStateMsg.TransferReady_ReadyToLoad,
                AtReadyToLoad,
                E87LPTransferState.READY_TO_LOAD);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.TRANSFER_READY,
                E87LPTransferStateMsg.TransferReady_ReadyToUnload,
                CarrierReadyToUnload,
                E87LPTransferState.READY_TO_UNLOAD);

            // Apart from the any-state messages, READY_TO_LOAD and READY_TO_UNLOAD leave only
            // through their TransferBlock messages. TRANSFER_BLOCKED can then return to either
            // ready state, and CancelCarrier from there also leads to READY_TO_UNLOAD.
            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.READY_TO_LOAD,
                E87LPTransferStateMsg.ReadyToLoad_TransferBlock,
                AtTransferBlocked,
                E87LPTransferState.TRANSFER_BLOCKED);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.READY_TO_UNLOAD,
                E87LPTransferStateMsg.ReadyToUnload_TransferBlock,
                AtTransferBlocked,
                E87LPTransferState.TRANSFER_BLOCKED);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.TRANSFER_BLOCKED,
                E87LPTransferStateMsg.TransferBlock_ReadyToLoad,
                AtReadyToLoad,
                E87LPTransferState.READY_TO_LOAD);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.TRANSFER_BLOCKED,
                E87LPTransferStateMsg.TransferBlock_ReadyToUnload,
                CarrierReadyToUnload,
                E87LPTransferState.READY_TO_UNLOAD);

            Transition<E87LPTransferState, E87LPTransferStateMsg>(
                E87LPTransferState.TRANSFER_BLOCKED,
                E87LPTransferStateMsg.CancelCarrier,
                CarrierReadyToUnload,
                E87LPTransferState.READY_TO_UNLOAD);

            // These three transitions apply in every state. ServiceOut lands in OUT_OF_SERVICE and
            // saves that mode. FSM_Timeout returns to NoState through AtServiceInCheckPort, where
            // the NoState NONE entry applies again.
            AnyStateTransition((int)E87LPTransferStateMsg.ServiceOut,
                                   ToServiceOff,
                                   (int)E87LPTransferState.OUT_OF_SERVICE);

            AnyStateTransition((int)E87LPTransferStateMsg.Destroy,
                                   DestroyState,
                                   (int)E87LPTransferState.NoState);

            AnyStateTransition((int)E87LPTransferStateMsg.FSM_Timeout,
                                AtServiceInCheckPort,
                                (int)E87LPTransferState.NoState);
        }

        /// <summary>
        /// 初始化状态触发的方式
        /// </summary>
        private void InitStateTriggers()
        {
            // Registers LPT_NotifyState and LPT_PortDataChange, the two event names this class
            // passes to EV.Notify, under the E87Service module with the local constants as text.
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.LPT_NotifyState, nS_RC));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), E87Service.LPT_PortDataChange, nS_RL));
        }

        #region State Transitions

        /// <summary>
        /// 状态机进入NoState时根据Service模式，判断下一个状态是什么
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CheckServiceMode(object[] arg)
        {
            // Runs from the NoState entry, where both ServiceIn and the any-state ServiceOut have
            // transitions. The posted message then carries the machine out of NoState.
            if (_inService == E87LPTransferState.OUT_OF_SERVICE)
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.ServiceOut);
            }
            else
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.ServiceIn);
            }
            return true;
        }

        private bool AtServiceInCheckPort(object[] arg)
        {
            // Returns true only when no carrier is placed on the port, and false when one is. This
            // value is the action's return for the FSM_Timeout transition.
            var flag = _loadportModule.IsPlacement;
            if (!flag)
            {
                return true;
            }
            return false;
        }

        private bool ToServiceIn(object[] arg)
        {
            // _inService is set before the report and the save, so ChangeState reports IN_SERVICE
            // and the config receives its int value.
            _inService = E87LPTransferState.IN_SERVICE;
            ChangeState(_inService);

            // Config is written only when the key already exists. A port without the key keeps the
            // new mode in memory only and starts OUT_OF_SERVICE again on its next construction.
            var result = SC.ContainsItem(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode");
            if (result)
            {
                SC.SetItemValue(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode", (int)_inService);
            }
            return true;
        }

        private bool ToServiceOff(object[] arg)
        {
            // Does the same as ToServiceIn but for OUT_OF_SERVICE, and can run from any state on
            // ServiceOut.
            _inService = E87LPTransferState.OUT_OF_SERVICE;
            ChangeState(_inService);

            var result = SC.ContainsItem(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode");
            if (result)
            {
                SC.SetItemValue(ModuleName.E87LoadportTransferStateMachine + Name + "_ServiceMode", (int)_inService);
            }
            return true;
        }

        private bool DestroyState(object[] arg)
        {
            return true;
        }

        private bool TimeoutCreateState(object[] arg)
        {
            return true;
        }

        /// <summary>
        /// This action and the two like it below only report the target state; the FSM itself moves
        /// by the target given in the transition table.
        /// </summary>
        private bool AtTransferBlocked(object[] arg)
        {
            ChangeState(E87LPTransferState.TRANSFER_BLOCKED);
            return true;
        }

        private bool AtTransferReady(object[] arg)
        {
            ChangeState(E87LPTransferState.TRANSFER_READY);
            return true;
        }

        private bool AtReadyToLoad(object[] arg)
        {
            ChangeState(E87LPTransferState.READY_TO_LOAD);
            return true;
        }

        /// <summary>
        /// Publishes the state but does not change the FSM. The payload is the port id plus the
        /// state's int value under LP_TRANSFER_STATUS.
        /// </summary>
        private void ChangeState(E87LPTransferState state)
        {
            //publish event
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>();
            valuePairs[E87Service.PORT_ID] = _loadportModule.PortId;
            valuePairs[E87Service.LP_TRANSFER_STATUS] = (int)state;
            Aitex.Core.RT.Event.EV.Notify(E87Service.LPT_NotifyState, valuePairs);
        }

        private bool AtServiceInCheckIdle(object[] arg)
        {
            // IsIdle is read at the moment the NONE entry runs, so whether the port becomes ready
            // or blocked depends on the port at that instant.
            var flag = _loadportModule.IsIdle;
            if (flag)
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.Inservice_TransferReady);
            }
            else
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.Inservice_TransferBlock);
            }

            return true;
        }

        private bool AtTransferReadyCheckPort(object[] arg)
        {
            // A placed carrier means unload next; an empty port means load next.
            var flag = _loadportModule.IsPlacement;
            if (flag)
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.TransferReady_ReadyToUnload);
            }
            else
            {
                CheckToPostMessage((int)E87LPTransferStateMsg.TransferReady_ReadyToLoad);
            }

            return true;
        }

        private bool CarrierReadyToUnload(object[] arg)
        {
            // Publishes two events: the LPT_NotifyState report from ChangeState, then
            // LPT_PortDataChange, which adds the carrier id. It runs from TRANSFER_READY, from
            // TRANSFER_BLOCKED and on CancelCarrier.
            ChangeState(E87LPTransferState.READY_TO_UNLOAD);
            SerializableDictionary<string, object> valuePairs = new SerializableDictionary<string, object>();
            valuePairs[E87Service.PORT_ID] = _loadportModule.PortId;
            // The unload report carries the ready-to-unload state with the carrier id.
            valuePairs[E87Service.LP_TRANSFER_STATUS] = (int)E87LPTransferState.READY_TO_UNLOAD;
            // Uses the port's CarrierId, while the access and slot map machines read
            // AssociatedCarrierId.
            valuePairs[E87Service.LP_CARRIER_ID] = _loadportModule.CarrierId;
            Aitex.Core.RT.Event.EV.Notify(E87Service.LPT_PortDataChange, valuePairs);
            return true;
        }
        #endregion

        #region FSM Helpers

        /// <summary>
        /// 判断 当前的状态 是否能通过当前消息进行状态变迁 
        /// </summary>
        /// <param name="msg"> the msg sent to the FSM</param>
        /// <param name="reason"> the reason explansion for the false transition</param>
        /// <param name="args"> the variant length argument list</param>
        /// <returns></returns>
        public bool CheckToPostMessage(int msg, out string reason, params object[] args)
        {
            // reason stays OK on success; on refusal it holds the logged text.
            reason = E87Service.OK;
            //这层用于做纠错，每个Post消息都要先判断FSM的状态
            if (fsm.FindTransition(fsm.State, msg))
            {
                fsm.PostMsg(msg, args);
                return true;
            }

            reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87LPTransferState)fsm.State,
                                                (E87LPTransferStateMsg)msg);
            LOG.Write(eEvent.ERR_SECS,
                        ModuleName.System,
                        reason);
            return false;
        }

        /// <summary>
        /// 同 向FSM 传递消息，先判断 Transition 确实在FSM 中存在
        /// </summary>
        /// <param name="msg"> the msg</param>
        /// <param name="args"> the variable length of parameters</param>
        /// <returns></returns>
        public bool CheckToPostMessage(int msg, params object[] args)
        {
            // This overload keeps reason local, so callers such as the NONE-driven actions receive
            // only the bool while the refusal still goes to the log.
            string reason = E87Service.OK;
            //这层用于做纠错，每个Post消息都要先判断FSM的状态
            if (fsm.FindTransition(fsm.State, msg))
            {
                fsm.PostMsg(msg, args);
                return true;
            }

            reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87LPTransferState)fsm.State,
                                                (E87LPTransferStateMsg)msg);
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
                // nothing and writes no log.
                reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                    Name,
                                                    (E87LPTransferState)fsm.State,
                                                    (E87LPTransferStateMsg)msg);
                return false;
            }

            reason = E87Service.OK;
            return true;
        }

        private void CreateState(E87LPTransferState state)
        {
            // Registers each enum value's integer as a state id, with its name as the label.
            fsm.MapState((int)state, state.ToString());
        }
        #endregion
    }
}
