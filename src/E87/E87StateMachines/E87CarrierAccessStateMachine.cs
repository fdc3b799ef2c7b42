/*
 * Tracks whether the carrier at one load port is not accessed or in access, using a framework
 * state machine whose states come from E87CarrierAccessStatus. The constructor maps every enum
 * value to a state. Init then builds the transition table, registers the event items and marks the
 * machine running. Callers send messages through CheckToPostMessage, which posts only when the
 * current state has a transition for the message and logs the refusal otherwise; Check runs the
 * same test without posting. The transition actions write the resulting access status for the
 * port's carrier into the shared E87CarrierManager singleton.
 */
using System;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Aitex.Core.Utilities;
using MECF.Framework.Common.Equipment;
using SecsGem.Core.Application.E87.EnumData;

namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public class E87CarrierAccessStateMachine : Entity, IEntity
    {
        #region No Topic State + No Topic Event

        /// <summary>
        /// State Transition 4
        /// </summary>
        private const string nAtA_NA = "NotAccessToInAccess";
        /// <summary>
        /// State Transition 5
        /// </summary>
        private const string nAtB_CA = "InAccessToComplete";
        /// <summary>
        /// State Transition 6
        /// </summary>
        private const string nAtB_SA = "InAccessToStopped";
        /// <summary>
        /// Event Access Unload
        /// </summary>
        private const string eAU = "AccessUnload";

        #endregion

        #region Members and Properties

        /// <summary>
        /// 状态机的名称
        /// </summary>
        private string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// AssociatedCarrierId and PortId are read from the port when each action runs, so updates
        /// go to whatever carrier the port is bound to at that moment, not at construction.
        /// </summary>
        private E87LoadPort _loadPort;

        /// <summary>
        /// 当前的Access状态
        /// </summary>
        public CarrierAccessingStatus AccessStatus => (CarrierAccessingStatus)fsm.State;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="loadPort"></param>
        public E87CarrierAccessStateMachine(string name, E87LoadPort loadPort)
        {
            _name = name;
            _loadPort = loadPort;
            // The FSM name is the given name plus "_E87_CA_FSM", which keeps it apart from the
            // slot map and transfer machines built for the same port.
            fsm = new StateMachine(name + "_E87_CA_FSM", 99, 500);

            //Init the states of stm
            EnumLoop<E87CarrierAccessStatus>.ForEach(CreateState);
        }

        /// <summary>
        /// 初始化状态机，绑定状态Transition Map,以及事件触发的方式
        /// </summary>
        /// <returns></returns>
        protected override bool Init()
        {
            // Transitions are registered before triggers, and Running is set last, so the machine
            // is flagged running only after its table is complete.
            InitStateTransitions();
            InitStateTriggers();

            Running = true;
            return true;
        }

        /// <summary>
        /// 初始化 状态转换
        /// </summary>
        private void InitStateTransitions()
        {
            // NoState accepts four start messages (Bind, ReserverAtPort, CarrierNotification,
            // IdReadSuccess), and each leads to NotAccessed through CreateState. NotAccessed has
            // no transition for any of them, so CheckToPostMessage refuses and logs a repeated
            // start message.
            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NoState,
                E87CarrierAccessMsg.Bind,
                CreateState,
                E87CarrierAccessStatus.NotAccessed);

            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NoState,
                E87CarrierAccessMsg.ReserverAtPort,
                CreateState,
                E87CarrierAccessStatus.NotAccessed);

            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NoState,
                E87CarrierAccessMsg.CarrierNotification,
                CreateState,
                E87CarrierAccessStatus.NotAccessed);

            // Destroy is accepted only in NoState and leaves the machine there. In other states it
            // is refused; CarrierRemoved is the message that brings any state back to NoState.
            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NoState,
                E87CarrierAccessMsg.Destroy,
                DestroyState,
                E87CarrierAccessStatus.NoState);

            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NoState,
                E87CarrierAccessMsg.IdReadSuccess,
                CreateState,
                E87CarrierAccessStatus.NotAccessed);

            // LoadStart is accepted only from NotAccessed. For example, NotAccessed + LoadStart
            // runs StartLoadUnload, writes InAccess to the carrier manager and moves to InAccess,
            // while LoadStart sent in InAccess is refused.
            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
                E87CarrierAccessStatus.NotAccessed,
                E87CarrierAccessMsg.LoadStart,
                StartLoadUnload,
                E87CarrierAccessStatus.InAccess);

            // UnLoadComplete returns InAccess to NotAccessed and, through CreateState, writes
            // NotAccessed to the manager again.
            Transition<E87CarrierAccessStatus, E87CarrierAccessMsg>(
              E87CarrierAccessStatus.InAccess,
              E87CarrierAccessMsg.UnLoadComplete,
              CreateState,
              E87CarrierAccessStatus.NotAccessed);

            // CancelCarrier and CarrierRemoved are registered for every state. CancelCarrier
            // reuses CreateState, so the manager records NotAccessed. CarrierRemoved runs
            // DestroyState and ends in NoState without touching the manager.
            AnyStateTransition<E87CarrierAccessStatus, E87CarrierAccessMsg>
                (E87CarrierAccessMsg.CancelCarrier,
                CreateState,
                E87CarrierAccessStatus.NotAccessed);

            AnyStateTransition<E87CarrierAccessStatus, E87CarrierAccessMsg>
                (E87CarrierAccessMsg.CarrierRemoved,
                DestroyState,
                E87CarrierAccessStatus.NoState);
        }

        /// <summary>
        /// 初始化状态触发的方式
        /// </summary>
        private void InitStateTriggers()
        {
            // Each registration pairs two of the constants under the E87Service module, chaining
            // eAU, nAtA_NA, nAtB_CA, nAtB_SA and back to eAU.
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), eAU, nAtA_NA));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), nAtA_NA, nAtB_CA));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), nAtB_CA, nAtB_SA));
            EV.Subscribe(new EventItem(ModuleName.E87Service.ToString(), nAtB_SA, eAU));
        }

        /// <summary>
        /// 创建状态时，刷新Carrier的Access状态为NotAccessed
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CreateState(object[] arg)
        {
            // This object[] overload is the transition action, while the enum overload of the same
            // name maps states. C# chooses between them by the delegate type each call site
            // expects. NotAccessed is passed to the manager as its int value.
            Singleton<E87CarrierManager>.Instance.UpdateAccess(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            (int)CarrierAccessingStatus.NotAccessed);
            return true;
        }

        /// <summary>
        /// 开始取放料后刷新Carrier的Access状态为InAccess
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool StartLoadUnload(object[] arg)
        {
            // Makes the same manager call as CreateState but with InAccess, and runs only on the
            // NotAccessed-to-InAccess step.
            Singleton<E87CarrierManager>.Instance.UpdateAccess(_loadPort.AssociatedCarrierId,
                                                                                            _loadPort.PortId,
                                                                                            (int)CarrierAccessingStatus.InAccess);
            return true;
        }

        /// <summary>
        /// DestroyState does no work, so moving to NoState leaves the manager's last recorded
        /// access status as it was.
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
            //CheckState Before ForPort
            if (fsm.FindTransition(fsm.State, msg))
            {
                // The message is posted only after FindTransition confirms the current state
                // accepts it.
                fsm.PostMsg(msg, args);
                return true;
            }

            // A refusal is logged as ERR_SECS with the machine name, current state and message
            // formatted into SM_TRANS_StateNotAllowMsg. Nothing is posted, and the caller gets
            // false.
            LOG.Write(eEvent.ERR_SECS,
                        ModuleName.System,
                        string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87CarrierAccessStatus)fsm.State,
                                                (E87CarrierAccessMsg)msg));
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
            // reason is preset to OK so the success path returns it unchanged. On refusal it is
            // replaced by the same formatted text that is written to the log.
            reason = E87Service.OK;
            //这层用于做纠错，每个Post消息都要先判断FSM的状态
            if (fsm.FindTransition(fsm.State, msg))
            {
                fsm.PostMsg(msg, args);
                return true;
            }

            reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                Name,
                                                (E87CarrierAccessStatus)fsm.State,
                                                (E87CarrierAccessMsg)msg);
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
                // Check builds the same refusal text as CheckToPostMessage but neither posts nor
                // logs, so a caller can test a message with no side effects; args is not used.
                reason = string.Format(E87Service.SM_TRANS_StateNotAllowMsg,
                                                    Name,
                                                   (E87CarrierAccessStatus)fsm.State,
                                                   (E87CarrierAccessMsg)msg);
                return false;
            }

            reason = E87Service.OK;
            return true;
        }

        /// <summary>
        /// Called once per enum value from the constructor, this registers the value's integer as a
        /// state id with its enum name as the label.
        /// </summary>
        private void CreateState(E87CarrierAccessStatus state)
        {
            fsm.MapState((int)state, state.ToString());
        }
        #endregion
    }
}
