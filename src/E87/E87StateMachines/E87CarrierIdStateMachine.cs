/*
 * Tracks the ID verification of a carrier at one load port as a finite state machine. Messages
 * enter through CheckToPostMessage and are matched against the transition table built in Init.
 * Each handler reports the resulting state through InitTransitions(E87CarrierIdState), which
 * raises the CarrierIdStatus event and, for any state but NoState, updates E87CarrierManager. The
 * constructor names every E87CarrierIdState value before Init adds transitions, and Init
 * subscribes the event before setting Running. When a message carries an E87Carrier, CarrierMap
 * registers it and associates it with the port.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Core.Utilities;
using MECF.Framework.Common.Equipment;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;

namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public class E87CarrierIdStateMachine : Entity
    {
        /// <summary>
        /// Used both as the subscribed event name in RegisState() and as the name raised on every
        /// status report, so the two always match.
        /// </summary>
        private const string CARRIERIDSTATUS = "CarrierIdStatus";

        private string _name;

        /// <summary>
        /// Supplies the placement and loaded flags, RFID reads, port ID and carrier IDs that the
        /// handlers below read or act on.
        /// </summary>
        private E87LoadPort _loadPort;

        public string Name
        {
            get { return _name; }
        }

        public CarrierIdStatus CarrierIdStatus
        {
            get { return (CarrierIdStatus)fsm.State; }
        }

        public E87CarrierIdStateMachine(string name, E87LoadPort loadPort)
        {
            _name = name;
            _loadPort = loadPort;
            // Maps each E87CarrierIdState value to its name through RegisState(E87CarrierIdState),
            // so states are named before Init adds transitions that refer to them.
            fsm = new StateMachine(name + ".FSM", 99, 500);
            EnumLoop<E87CarrierIdState>.ForEach(RegisState);
        }

        protected override bool Init()
        {
            InitTransitions();
            RegisState();
            Running = true;
            return true;
        }

        private void InitTransitions()
        {
            // Each entry reads: from state, message, handler, next state. Bind,
            // CarrierNotification and ReserverAtPort all go through ReadCarrierId, which registers
            // any carrier passed and reports IdNotRead.
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.Bind, ReadCarrierId, E87CarrierIdState.IdNotRead);
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.CarrierNotification, ReadCarrierId, E87CarrierIdState.IdNotRead);
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.ReserverAtPort, ReadCarrierId, E87CarrierIdState.IdNotRead);
            // A successful read while still in NoState skips IdNotRead and goes straight to
            // WaitingForHost.
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.IdReadSuccess, E87HostCommandConfirm, E87CarrierIdState.WaitingForHost);
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.IdReadSuccessCheckFail, E87HostCommandConfirm, E87CarrierIdState.WaitingForHost);

            // ProceedWithCarrier from NoState re-reads the ID when a carrier is placed; from
            // IdNotRead it only triggers an RFID read and the state stays put.
            Transition(E87CarrierIdState.NoState, E87CarrierIdStateMsg.ProceedWithCarrier, InitTransitions, E87CarrierIdState.IdNotRead);
            Transition(E87CarrierIdState.IdNotRead, E87CarrierIdStateMsg.ProceedWithCarrier, RegisState, E87CarrierIdState.IdNotRead);

            Transition(E87CarrierIdState.IdNotRead, E87CarrierIdStateMsg.VerficationOk, CancelVerificationIdVerificationOk, E87CarrierIdState.IdVerificationOk);
            Transition(E87CarrierIdState.IdNotRead, E87CarrierIdStateMsg.IdReadSuccessCheckFail, E87HostCommandConfirm, E87CarrierIdState.WaitingForHost);
            Transition(E87CarrierIdState.IdNotRead, E87CarrierIdStateMsg.CarrierIdReadFail, E87HostCommandConfirm, E87CarrierIdState.WaitingForHost);
            Transition(E87CarrierIdState.IdNotRead, E87CarrierIdStateMsg.Destroy, InitToNoState, E87CarrierIdState.NoState);

            // Host acceptance: IdVerificationOk compares the carrier passed with the message
            // against the CarrierId of the port.
            Transition(E87CarrierIdState.WaitingForHost, E87CarrierIdStateMsg.ProceedWithCarrier, IdVerificationOk, E87CarrierIdState.IdVerificationOk);
            Transition(E87CarrierIdState.WaitingForHost, E87CarrierIdStateMsg.CancelCarrier, IdVerificationFailed, E87CarrierIdState.IdVerificationFailed);

            // Cancelling after verification may unload the port, but the state stays
            // IdVerificationOk.
            Transition(E87CarrierIdState.IdVerificationOk, E87CarrierIdStateMsg.CancelCarrier, CancelCarrier, E87CarrierIdState.IdVerificationOk);

            // CarrierRemoved is accepted from any state and returns to NoState.
            AnyStateTransition(E87CarrierIdStateMsg.CarrierRemoved, InitToNoState, E87CarrierIdState.NoState);
        }

        /// <summary>
        /// Subscribes the event that InitTransitions(E87CarrierIdState) raises, under SC.S14.
        /// </summary>
        private void RegisState()
        {
            EV.Subscribe(new EventItem(SC.S14, CARRIERIDSTATUS, "CarrierIdStatus_Notify"));
        }

        /// <summary>
        /// Handler for ProceedWithCarrier in NoState. It does nothing unless the port reports a
        /// placement. Otherwise it registers any carrier in args, reports IdNotRead and then reads
        /// the RFID tag.
        /// </summary>
        private bool InitTransitions(object[] args)
        {
            if (_loadPort.IsPlacement)
            {
                ReadCarrierId(args);

                _loadPort.ReadRfid(out string carrierId);
            }

            return true;
        }

        /// <summary>
        /// Handler for ProceedWithCarrier in IdNotRead. It triggers an RFID read when a carrier is
        /// placed and sends no status report.
        /// </summary>
        private bool RegisState(object[] args)
        {
            if (_loadPort.IsPlacement)
            {
                _loadPort.ReadRfid(out string carrierId);
            }
            return true;
        }

        /// <summary>
        /// Used by Destroy and CarrierRemoved. The NoState report leaves the stored carrier status
        /// untouched.
        /// </summary>
        private bool InitToNoState(object[] args)
        {
            InitTransitions(E87CarrierIdState.NoState);
            return true;
        }

        #region VerificationFailed
        /// <summary>
        /// Requires args[0] to be an E87Carrier whose ObjectId equals the port's CarrierId. For
        /// example, carrier "C1" at a port whose CarrierId is "C1" is reported as IdVerificationOk.
        /// Carrier "C2" there is logged as an error and returns false with no report. Null or empty
        /// args also return false.
        /// </summary>
        private bool IdVerificationOk(object[] args)
        {
            if(args == null || args.Length == 0)
            {
                return false;
            }
            if(!(args[0] is E87Carrier))
            {
                return false;
            }
            E87Carrier carrier = args[0] as E87Carrier;
            if(carrier.ObjectId == _loadPort.CarrierId)
            {
                InitTransitions(E87CarrierIdState.IdVerificationOk);
                return true;
            }
            else
            {
                LOG.Error($"IdVerificationOk failed, carrier id is {carrier.ObjectId}, expect carrierid {_loadPort.CarrierId}, association failed");
                return false;
            }
        }

        private bool CancelVerificationIdVerificationOk(object[] arg)
        {
            InitTransitions(E87CarrierIdState.IdVerificationOk);
            return true;
        }

        private bool IdVerificationFailed(object[] arg)
        {
            InitTransitions(E87CarrierIdState.IdVerificationFailed);
            return true;
        }
        #endregion

        /// <summary>
        /// Registration runs before the IdNotRead report.
        /// </summary>
        private bool ReadCarrierId(object[] args)
        {           
            CarrierMap(args);

            InitTransitions(E87CarrierIdState.IdNotRead);

            return true;
        }

        /// <summary>
        /// Acts only when args[0] is an E87Carrier. The carrier is then added to E87CarrierManager
        /// and its ObjectId is associated with this port's PortId. Any other first argument, or an
        /// empty array, leaves both managers untouched.
        /// </summary>
        private void CarrierMap(object[] args)
        {
            E87Carrier carrier = null;
            if (args.Length > 0)
            {
                if (args[0] is E87Carrier)
                {
                    carrier = (E87Carrier)args[0];
                    Singleton<E87CarrierManager>.Instance.AddCarrier(carrier);
                    Singleton<E87AssociateManager>.Instance.Associate(carrier.ObjectId, _loadPort.PortId);               
                }
            }
        }

        /// <summary>
        /// Shared by the read-success, check-fail and read-fail transitions, so all three report
        /// WaitingForHost.
        /// </summary>
        private bool E87HostCommandConfirm(object[] args)
        {
            InitTransitions(E87CarrierIdState.WaitingForHost);
            return true;
        }

        /// <summary>
        /// Unloads only when the port reports IsLoaded, and returns true either way.
        /// </summary>
        private bool CancelCarrier(object[] args)
        {
            if (_loadPort.IsLoaded)
            {
                _loadPort.UnLoad();
            }
            return true;
        }

        #region Function

        /// <summary>
        /// The payload carries PortId, the port's AssociatedCarrierId under the CARRIERIDSTATUS
        /// key, and the new state as an int under CARRIERIDSTATUSAFTER.
        /// </summary>
        private void InitTransitions(E87CarrierIdState s)
        {
            var tunnel = new SerializableDictionary<string, object>();
            tunnel[CARRIERINFO.PORTID] = _loadPort.PortId;
            tunnel[CARRIERINFO.CARRIERIDSTATUS] = _loadPort.AssociatedCarrierId;
            tunnel[CARRIERINFO.CARRIERIDSTATUSAFTER] = (int)s;
            EV.Notify(CARRIERIDSTATUS, tunnel);

            if (s != E87CarrierIdState.NoState)
            {
                Singleton<E87CarrierManager>.Instance.UpdateCarrierIdStatus(_loadPort.AssociatedCarrierId, _loadPort.PortId, (int)s);
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// A message the current state has no transition for is logged at debug level and rejected.
        /// Otherwise it is posted with args to the matching handler.
        /// </summary>
        public bool CheckToPostMessage(int msg, params object[] args)
        {
            if (!fsm.FindTransition(fsm.State, msg))
            {
                LOG.Write(eEvent.ERR_DEBUG, ModuleName.System, string.Format($"{Name} state:{(E87CarrierIdState)fsm.State} is not allow {(E87CarrierIdStateMsg)msg}"));
                return false;
            }

            fsm.PostMsg(msg, args);
            return true;
        }

        /// <summary>
        /// Same check as above, but also hands back the rejection text, or "Pass" when the message
        /// is posted.
        /// </summary>
        public bool CheckToPostMessage(int msg, out string reason, params object[] args)
        {
            reason = "Pass";
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = string.Format($"{Name} state:{(E87CarrierIdState)fsm.State} is not allow {(E87CarrierIdStateMsg)msg}");
                LOG.Write(eEvent.ERR_DEBUG, ModuleName.System, reason);
                return false;
            }

            fsm.PostMsg(msg, args);
            return true;
        }

        /// <summary>
        /// Dry run: tells whether the current state accepts msg, without posting or logging.
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = string.Format($"{Name} state:{(E87CarrierIdState)fsm.State} is not allow {(E87CarrierIdStateMsg)msg}");
                return false;
            }

            reason = "Pass";
            return true;
        }

        private void RegisState(E87CarrierIdState s)
        {
            fsm.MapState((int)s, s.ToString());
        }
        #endregion
    }
}
