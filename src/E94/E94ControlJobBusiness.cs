/*
 * Wraps one E94 control job in an E94ControlJobStateMachine and decides whether the job may start.
 * The constructor creates and initializes the machine for the job's ObjectId, and State casts the
 * machine's current state. The lifecycle methods each post one trigger message to the machine:
 * Select, Queue, JobComplete, PauseJob, ResumeJob, StopJob, AbortJob, Delete or DeSelect. Start
 * checks the job's E40 process jobs and E87 carriers, then asks the equipment command to start
 * each inner control job that E94CarrierControlJobManager lists for it. Stop and Abort, after
 * posting their trigger, also dequeue every process job of the control job from the E40 manager.
 * E94ControlJobManager creates one instance per EnQueue call and drives it through these methods.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.Util;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Application.E87.StateMachines;
using SecsGem.Core.Application.E94.Model;
using SecsGem.Hsms.Core;
using System.Collections.Generic;
using System.Linq;

namespace SecsGem.Core.Application.E94
{
    public class E94ControlJobBusiness
    {
        private E94ControlJob controlJob;

        public E94ControlJob ControlJob
        {
            get { return controlJob; }
            set { controlJob = value; }
        }

        /// <summary>
        /// Casts the machine's integer ControlJobState straight to E94ControlJobState, so the two
        /// are used as one numbering.
        /// </summary>
        public E94ControlJobState State
        {
            get { return (E94ControlJobState)machine.ControlJobState; }
        }

        private E94ControlJobStateMachine machine = null;

        /// <summary>
        /// Builds the machine with the job's ObjectId and this wrapper, then initializes it, so the
        /// wrapper is ready for the Queue trigger that EnQueue posts right after construction.
        /// </summary>
        public E94ControlJobBusiness(E94ControlJob controlJob)
        {
            this.controlJob = controlJob;
            machine = new E94ControlJobStateMachine(controlJob.ObjectId, this);
            machine.Initialize();
        }

        /// <summary>
        /// Returns whether the machine accepted the Select trigger; the manager clears its current
        /// job id when this is false.
        /// </summary>
        public bool Selected()
        {
            return machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.Select);
        }
        /// <summary>
        /// The result of CheckToPostMessage is dropped here, as in the other trigger methods except
        /// Selected, so a trigger the machine refuses goes unreported.
        /// </summary>
        public void Queued()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.Queue);
        }

        /// <summary>
        /// Returns true only when every gate passes and every inner control job accepts its start.
        /// The gates run in this order: every processing-spec entry is non-null and known to the
        /// E40 manager; each of those process jobs is SETTING_UP or WAITING_FOR_START; each input
        /// carrier passes CheckE87Carriers; and at least one inner job is mapped to this ObjectId.
        /// The first failing gate sets reason.
        /// </summary>
        public bool Start(bool isAuto, out string reason)
        {
            reason = string.Empty;
            bool res1 = CheckProcessJobsExist(out reason);
            if (!res1)
            {
                HsmsLogMamager.Instance.Error(reason);
                return false;
            }
            // CheckExistState logs which process job is in which state.
            if (!NewCheckProcessJobsExist())
            {
                reason = "Start control job Abnormal: a process job of " + controlJob.ObjectId + " is not SETTING_UP or WAITING_FOR_START";
                return false;
            }
            bool res = CheckE87Carriers(out reason);
            if (!res)
            {
                HsmsLogMamager.Instance.Error(reason);
                return false;
            }
            List<string> innerCJIds = Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJListByE94CJ(controlJob.ObjectId);
            if (innerCJIds == null || innerCJIds.Count == 0)
            {
                reason = controlJob.ObjectId + "Do not exist innerCJ,Stop is Failed!";
                return false;
            }

            // Starts the inner jobs in list order and returns false at the first refusal, leaving
            // reason empty. Inner jobs started before the refusal stay started, and the machine
            // gets no StartJob trigger.
            for (int i = 0; i < innerCJIds.Count; i++)
            {
                bool isExcute = Singleton<SecGemApplication>.Instance.EquipmentCommand.StartControlJob(innerCJIds[i]);
                if (!isExcute) { return false; }
            }

            // StartJob in the manager passes false, so the StartJob trigger is posted here. With
            // isAuto true, this method does not advance the machine.
            if (!isAuto)
            {
                machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.StartJob);
            }
            return true;
        }

        /// <summary>
        /// 检查E87载具的状态，必须未处理且SlotMap与ID均已验证通过，才可以开始工艺
        /// </summary>
        private bool CheckE87Carriers(out string reason)
        {
            // Every carrier in CarrierInputSpec must exist in the E87 manager, have no process
            // state yet, and have both its slot map and its carrier ID verified. The first carrier
            // that fails sets reason. An empty CarrierInputSpec passes.
            reason = string.Empty;
            for (int i = 0; i < controlJob.CarrierInputSpec.Count; i++)
            {
                string carrierId = controlJob.CarrierInputSpec[i];
                E87Carrier carrier = E87CarrierManager.Instance.GetCarrier(carrierId);
                if (carrier == null)
                {
                    reason = "Start control job Abnormal: " + carrierId + " does not exist";
                    return false;
                }
                // NoState is the value treated here as not processing, which is why the message
                // names NOTPROCESSING.
                if (carrier.ProcessState != E87ProcessState.NoState)
                {
                    reason = string.Format("Start control job Abnormal: E87 carrier {0} current state {1} is not NOTPROCESSING .", carrierId, carrier.ProcessState);
                    return false;
                }
                if (carrier.SlotMapStatus != SlotMapStatus.VerificationOk)
                {
                    reason = string.Format("Start control job Abnormal: E87 carrier {0} current slot map status  {1} is not VerificationOk.", carrierId, carrier.SlotMapStatus);
                    return false;
                }
                if (carrier.CarrierIdStatus != CarrierIdStatus.IdVerificationOk)
                {
                    reason = string.Format("Start control job Abnormal: E87 carrier {0} current id status  {1} is not IdVerificationOk.", carrierId, carrier.CarrierIdStatus);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 校验process jobid是否存在
        /// </summary>
        private bool CheckProcessJobsExist(out string reason)
        {
            reason = string.Empty;
            // A null entry is reported with its index; for example, a null third entry gives
            // "(index 2)". An empty processing spec passes.
            for (int i = 0; i < controlJob.ProcessingCtrlSpec.Count; i++)
            {
                E94ProcessJobRule data = controlJob.ProcessingCtrlSpec[i];
                if (data == null)
                {
                    reason = string.Format("Can no process start control job, null data in processing control spec (index {0})", i);
                    return false;
                }
                bool isContained = Aitex.Core.Util.Singleton<E40ProcessJobManager>.Instance.IsContained(data.ProcessJobId);
                if (!isContained)
                {
                    reason = "Can no process start control job, " + data.ProcessJobId + "process job is missing";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 校验E94Job中的每个E40Job的状态是否为SETTING_UP或WAITING_FOR_START
        /// </summary>
        /// <returns></returns>
        private bool NewCheckProcessJobsExist()
        {
            // Start calls this only after CheckProcessJobsExist, so every entry here is non-null
            // and its process job exists. The scan stops at the first process job that is not
            // ready.
            foreach (E94ProcessJobRule item in controlJob.ProcessingCtrlSpec)
            {
                if (!CheckExistState(item.ProcessJobId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A missing process job fails here without a log line. A process job found in any state
        /// other than SETTING_UP or WAITING_FOR_START is logged with its current state.
        /// </summary>
        private bool CheckExistState(string processID)
        {
            E40ProcessJob processJob = E40ProcessJobManager.Instance.GetProcessJobById(processID);
            if (processJob == null)
            {
                return false;
            }
            if (processJob.ProcessJobState == E40ProcessJobState.SETTING_UP || processJob.ProcessJobState == E40ProcessJobState.WAITING_FOR_START)
            {
                return true;
            }
            HsmsLogMamager.Instance.Error(string.Format("E94Job Bussiness  controlJob:{0},E40Job {1} State is {2} Can Start Failed!", controlJob.ObjectId, processJob.ObjId, processJob.ProcessJobState));
            return false;
        }

        public void Complete()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.JobComplete);
        }
        public void Paused()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.PauseJob);
        }

        public void Resume()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.ResumeJob);
        }

        /// <summary>
        /// Posts StopJob first, then dequeues each of the control job's process jobs from the E40
        /// manager. Abort follows the same order with AbortJob.
        /// </summary>
        public void Stop()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.StopJob);
            StopControlJobAllProcessJob();
        }

        public void Abort()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.AbortJob);
            StopControlJobAllProcessJob();
        }

        public void Delete()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.Delete);
        }

        /// <summary>
        /// DeSelected in the manager calls this after it has moved the job to the tail of the
        /// queue.
        /// </summary>
        public void Delected()
        {
            machine.CheckToPostMessage((int)E94StateMachineControlJobMsg.DeSelect);
        }

        /// <summary>
        /// Walks the processing-spec entries in order and asks the E40 manager to dequeue each
        /// one's process job. It is public and is also reached through Stop and Abort.
        /// </summary>
        public void StopControlJobAllProcessJob()
        {
            for (var i = 0; i < controlJob.ProcessingCtrlSpec.Count; i++)
            {
                E94ProcessJobRule data = controlJob.ProcessingCtrlSpec[i];
                string processId = data.ProcessJobId;
                E40ProcessJobManager.Instance.Dequeue(processId);
            }
        }
    }
}
