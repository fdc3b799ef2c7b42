/*
 * Drives one E94 control job through its lifecycle as a finite state machine and mirrors each
 * state it reaches into the control job held by E94ControlJobBusiness. Init first builds the
 * transition table in RegisState() and then subscribes the control-job events in
 * InitTransitions(). Messages enter through CheckToPostMessage, which drops any the current state
 * has no transition for. Most handlers raise an event carrying the job ID and the new state, then
 * set ControlJob.State. While the job is Seleced, timer messages decide whether to start it at
 * once or wait for a start command.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Core.Utilities;
using MECF.Framework.Common.Equipment;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.E94.Model;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87.StateMachines
{
    public class E94ControlJobStateMachine : Entity
    {
        #region Member

        private string _name;

        /// <summary>
        /// Supplies the ControlJob whose ID goes into every event and whose State the Notify
        /// handlers set, and performs the start in SeletedStateDealing.
        /// </summary>
        private E94ControlJobBusiness _csj;

        private string _controlJobSendEvent = SCEvents.CONTROLJOB_SEND;

        private string _controlJobSelectEvent = SCEvents.CONTROLJOB_SELECT;

        private string _controlJobExecuteEvent = SCEvents.CONTROLJOB_EXECUTE;

        private string _controlJobWaitingEvent = SCEvents.CONTROLJOB_WAITING;

        private string _controlJobPauseEvent = SCEvents.CONTROLJOB_PAUSE;

        private string _controlJobCompleteEvent = SCEvents.CONTROLJOB_COMPLETE;

        /// <summary>
        /// Holds the same event name as _controlJobCompleteEvent. This field is the one raised on
        /// JobComplete.
        /// </summary>
        private string _controlJobCompletedEvent = SCEvents.CONTROLJOB_COMPLETE;

        private string _controlJobAbortEvent = SCEvents.CONTROLJOB_ABORT;

        private string _controlJobMapEvent = SCEvents.CONTROLJOB_MAP;

        #endregion

        #region Proerties
        public string Name
        {
            get { return _name; }
        }

        public E94StateMachineControlJobState ControlJobState
        {
            get { return (E94StateMachineControlJobState)fsm.State; }
        }

        #endregion

        #region Contructor

        public E94ControlJobStateMachine(string name, E94ControlJobBusiness controlJobService)
        {
            _name = name;
            _csj = controlJobService;
            // Maps every E94StateMachineControlJobState value to its name before Init registers
            // transitions on those states.
            fsm = new StateMachine(name + ".FSM", 99, 500);
            EnumLoop<E94StateMachineControlJobState>.ForEach(RegisState);
        }

        #endregion

        #region Private Method

        protected override bool Init()
        {
            // Here RegisState() builds the transition table and InitTransitions() subscribes the
            // events.
            RegisState();
            InitTransitions();
            Running = true;
            return true;
        }
        
        private void RegisState()
        {
            // Queue only moves the job from NoState to Queued. Its handler does nothing and raises
            // no event.
            Transition(E94StateMachineControlJobState.NoState, E94StateMachineControlJobMsg.Queue, RegisState, E94StateMachineControlJobState.Queued);

            // A queued job that is cancelled, aborted or stopped returns to NoState without
            // raising any control-job event.
            Transition(E94StateMachineControlJobState.Queued, E94StateMachineControlJobMsg.CancelJob, InitTransitions, E94StateMachineControlJobState.NoState);
            Transition(E94StateMachineControlJobState.Queued, E94StateMachineControlJobMsg.AbortJob, InitTransitions, E94StateMachineControlJobState.NoState);
            Transition(E94StateMachineControlJobState.Queued, E94StateMachineControlJobMsg.StopJob, InitTransitions, E94StateMachineControlJobState.NoState);

            // Select raises the select event. After that, each TIMER message while the job is
            // Seleced runs SeletedStateDealing.
            Transition(E94StateMachineControlJobState.Queued, E94StateMachineControlJobMsg.Select, NotifyControlJobSelected, E94StateMachineControlJobState.Seleced);
            Transition(E94StateMachineControlJobState.Seleced, FSM_MSG.TIMER, SeletedStateDealing, E94StateMachineControlJobState.Seleced);
            Transition(E94StateMachineControlJobState.Seleced, E94StateMachineControlJobMsg.StartJob, NotifyControlJobExecuting, E94StateMachineControlJobState.Executing);
            Transition(E94StateMachineControlJobState.Seleced, E94StateMachineControlJobMsg.WaitingForStart, NotifyControlJobWaitingForStart, E94StateMachineControlJobState.WaitingForStart);

            Transition(E94StateMachineControlJobState.WaitingForStart, E94StateMachineControlJobMsg.StartJob, NotifyControlJobExecuting, E94StateMachineControlJobState.Executing);

            Transition(E94StateMachineControlJobState.Executing, E94StateMachineControlJobMsg.PauseJob, NotifyControlJobPaused, E94StateMachineControlJobState.Paused);
            Transition(E94StateMachineControlJobState.Paused, E94StateMachineControlJobMsg.ResumeJob, NotifyControlJobExecuting, E94StateMachineControlJobState.Executing);

            Transition(E94StateMachineControlJobState.Executing, E94StateMachineControlJobMsg.JobComplete, NotifyControlJobComplete, E94StateMachineControlJobState.Completed);
            // StopJob from Seleced, WaitingForStart, Executing or Paused raises the abort event
            // and ends in Completed.
            Transition(E94StateMachineControlJobState.Seleced, E94StateMachineControlJobMsg.StopJob, NotifyControlJobAbort, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.WaitingForStart, E94StateMachineControlJobMsg.StopJob, NotifyControlJobAbort, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.Executing, E94StateMachineControlJobMsg.StopJob, NotifyControlJobAbort, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.Paused, E94StateMachineControlJobMsg.StopJob, NotifyControlJobAbort, E94StateMachineControlJobState.Completed);
            // AbortJob from the same four states also ends in Completed, but raises the map event
            // through NotifyControlJobMap.
            Transition(E94StateMachineControlJobState.Seleced, E94StateMachineControlJobMsg.AbortJob, NotifyControlJobMap, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.WaitingForStart, E94StateMachineControlJobMsg.AbortJob, NotifyControlJobMap, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.Executing, E94StateMachineControlJobMsg.AbortJob, NotifyControlJobMap, E94StateMachineControlJobState.Completed);
            Transition(E94StateMachineControlJobState.Paused, E94StateMachineControlJobMsg.AbortJob, NotifyControlJobMap, E94StateMachineControlJobState.Completed);

            // Delete is the only transition out of Completed, back to NoState. DeSelect returns a
            // selected job to Queued without an event.
            Transition(E94StateMachineControlJobState.Completed, E94StateMachineControlJobMsg.Delete, InitTransitions, E94StateMachineControlJobState.NoState);
            Transition(E94StateMachineControlJobState.Seleced, E94StateMachineControlJobMsg.DeSelect, RegisState, E94StateMachineControlJobState.Queued);
        }

        /// <summary>
        /// Subscribes each control-job event under SC.S14 with its display name, before any handler
        /// can raise it.
        /// </summary>
        private void InitTransitions()
        {
            EV.Subscribe(new EventItem(SC.S14, _controlJobSendEvent, "ControlJob_Send"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobSelectEvent, "ControlJob_Selected"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobExecuteEvent, "ControlJob_Executing"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobWaitingEvent, "ControlJob_WaitingForStart"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobPauseEvent, "ControlJob_PauseJob"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobCompleteEvent, "ControlJob_Complete"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobAbortEvent, "ControlJob_Abort"));
            EV.Subscribe(new EventItem(SC.S14, _controlJobMapEvent, "ControlJob_Map"));
        }

        /// <summary>
        /// No-op handler used by Queue and DeSelect. It always returns true.
        /// </summary>
        private bool RegisState(object[] para)
        {
            return true;
        }


        /// <summary>
        /// No-op handler for the returns to NoState from Queued and from Completed.
        /// </summary>
        private bool InitTransitions(object[] para)
        {
            return true;
        }


        /// <summary>
        /// Each Notify handler keeps this order: raise the event with the state-machine value
        /// first, then set the job's E94ControlJobState to the matching value.
        /// </summary>
        private bool NotifyControlJobSelected(object[] para)
        {
            NotifyControlEvent(_controlJobSelectEvent, E94StateMachineControlJobState.Seleced);
            _csj.ControlJob.State = E94ControlJobState.Seleced;//CJ状态为选择
            return true;
        }

        private bool NotifyControlJobExecuting(object[] para)
        {
            NotifyControlEvent(_controlJobExecuteEvent, E94StateMachineControlJobState.Executing);
            _csj.ControlJob.State = E94ControlJobState.Executing;//CJ状态为执行中
            return true;
        }

        private bool NotifyControlJobWaitingForStart(object[] para)
        {
            NotifyControlEvent(_controlJobWaitingEvent, E94StateMachineControlJobState.WaitingForStart);
            _csj.ControlJob.State = E94ControlJobState.WaitingForStart;//CJ状态为等待开始
            return true;
        }

        private bool NotifyControlJobPaused(object[] para)
        {
            NotifyControlEvent(_controlJobPauseEvent, E94StateMachineControlJobState.Paused);
            _csj.ControlJob.State = E94ControlJobState.Paused;//CJ状态为暂停
            return true;
        }

        private bool NotifyControlJobComplete(object[] para)
        {
            NotifyControlEvent(_controlJobCompletedEvent, E94StateMachineControlJobState.Completed);
            _csj.ControlJob.State = E94ControlJobState.Completed;//CJ状态为已完成
            return true;
        }

        /// <summary>
        /// Used for AbortJob. It raises the map event and reports Completed as the state after.
        /// </summary>
        private bool NotifyControlJobMap(object[] para)
        {
            NotifyControlEvent(_controlJobMapEvent, E94StateMachineControlJobState.Completed);
            _csj.ControlJob.State = E94ControlJobState.Completed;//CJ状态为已完成
            return true;
        }

        /// <summary>
        /// Used for StopJob. It raises the abort event with Completed as the state after.
        /// </summary>
        private bool NotifyControlJobAbort(object[] para)
        {
            NotifyControlEvent(_controlJobAbortEvent, E94StateMachineControlJobState.Completed);
            _csj.ControlJob.State = E94ControlJobState.Completed;//CJ状态为已完成
            return true;
        }

        /// <summary>
        /// Runs on each TIMER message while the job is Seleced. If StartMethod is false, it posts
        /// WaitingForStart. Otherwise it calls _csj.Start(true, ...) and posts StartJob only when
        /// that returns true, which moves Seleced to Executing. When Start returns false, the job
        /// stays Seleced, so a later TIMER message runs this check again.
        /// </summary>
        private bool SeletedStateDealing(object[] para)
        {
            if (!_csj.ControlJob.StartMethod)
            {
                CheckToPostMessage((int)E94StateMachineControlJobMsg.WaitingForStart);
                return true;
            }
            else
            {
                bool started = _csj.Start(true, out var reason);
                if (started)
                {
                    CheckToPostMessage((int)E94StateMachineControlJobMsg.StartJob);
                }
                return started;
            }
        }
        /// <summary>
        /// The state sent is the int of the state-machine enum, not of E94ControlJobState. For
        /// example, an abort sends Completed.
        /// </summary>
        private void NotifyControlEvent(string evt, E94StateMachineControlJobState by)
        {
            var ctrljob = new SerializableDictionary<string, object>();
            ctrljob[CONTROLEVENT.CONTROLJOBID] = _csj.ControlJob.ObjectId;
            ctrljob[CONTROLEVENT.CONTROLJOBSTATEAFTER] = (int)by;
            EV.Notify(evt, ctrljob);
        }

        /// <summary>
        /// Names state s in the FSM. The constructor calls it once per enum value.
        /// </summary>
        private void RegisState(E94StateMachineControlJobState s)
        {
            fsm.MapState((int)s, s.ToString());
        }
        #endregion

        #region Public Method

        /// <summary>
        /// A message the current state has no transition for is logged and rejected. Otherwise it
        /// is posted with args. SeletedStateDealing uses this to post from inside a handler.
        /// </summary>
        public bool CheckToPostMessage(int msg, params object[] args)
        {
            string reason = "Pass";
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = string.Format($"{Name} state:{(E94StateMachineControlJobState)fsm.State} is not allow {(E94StateMachineControlJobMsg)msg}");
                LOG.Write(eEvent.ERR_DEBUG, ModuleName.System, reason);
                return false;
            }
            fsm.PostMsg(msg, args);
            return true;
        }

        /// <summary>
        /// Checks acceptance only, with no post and no log. The reason is the rejection text, or
        /// "Pass".
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = string.Format($"{Name} state:{(E94StateMachineControlJobState)fsm.State} is not allow {(E94StateMachineControlJobMsg)msg}");
                return false;
            }
            reason = "Pass";
            return true;
        }
        #endregion
    }
}
