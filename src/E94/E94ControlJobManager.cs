/*
 * Keeps a queue of E94 control jobs, a state-machine wrapper for each one, and the id of the
 * single job currently selected, and moves jobs from queued to selected to removed. Callers check
 * a job with CheckEnqueue and then add it with EnQueue. EnQueue registers an E94ControlJobBusiness
 * under the job's ObjectId in a concurrent dictionary and appends the job to a list that serves as
 * a FIFO queue; changes to that list in this class are made under a lock on the list itself. After
 * Initialize, a periodic job selects the head whenever nothing is current and dequeues the current
 * job once its business reports Completed. Start, stop, abort, pause and resume requests,
 * including OP requests keyed by inner control job id, fan out to the inner control jobs and then
 * post the matching trigger to the job's business.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Application.E94.Model;
using SecsGem.Hsms.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MECF.Framework.Common.FAServices.E94s;
using MECF.Framework.Common.FAServices.E40s;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;

namespace SecsGem.Core.Application.E94
{
    public class E94ControlJobManager : Singleton<E94ControlJobManager>
    {
        #region 变量
        /// <summary>
        /// E94CJ队列的容量
        /// </summary>
        private int capacity = 10;

        /// <summary>
        /// 容量
        /// </summary>
        public int Capacity
        {
            // The capacity is only read from outside and is used only by CheckEnqueue, which
            // refuses once Count >= capacity. With the value 10, nine queued jobs still let a
            // tenth through, and ten refuse an eleventh. EnQueue does not check it.
            get { return capacity; }
        }

        /// <summary>
        /// E94CJ的ID
        /// </summary>
        public List<E94ControlJob> controlJobQueue = new List<E94ControlJob>();

        /// <summary>
        /// 当前执行中的ID
        /// </summary>
        private string currentCtrolJobId;

        /// <summary>
        /// 当前执行中的ID
        /// </summary>
        public string CurrentCtrolJobId
        {
            // An empty or whitespace id means no job is selected, and the periodic tick then tries
            // to select the queue head. Selected sets it; DeSelected and Dequeue clear it, and
            // Remove clears it only when it removes that same job.
            get { return currentCtrolJobId; }
            set { currentCtrolJobId = value; }
        }

        /// <summary>
        /// 用于管理E94CJBusiness的ID
        /// </summary>
        private ConcurrentDictionary<string, E94ControlJobBusiness> ctrolJobBussinessQueue = new ConcurrentDictionary<string, E94ControlJobBusiness>();

        /// <summary>
        /// 定期任务
        /// </summary>
        private PeriodicJob pJob;
        #endregion 变量

        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            // Starts the periodic UpdateE94ControlState job, then publishes the two FA snapshot
            // providers through DATA and the inner-job command handlers through OP. Jobs are
            // selected and dequeued automatically only after this has run.
            pJob = new PeriodicJob(1000, UpdateE94ControlState, "UpdateE94ControlState", true, true);
            //对外提供数据服务
            DATA.Subscribe(FADefinitions.E94_CONTROLJOB_SERVICE_NAME, () => GetFAControlJobs());
            DATA.Subscribe(FADefinitions.E40_PROCESSJOB_SERVICE_NAME, () => GetFAProcessJobs());
            SubscribeOP();
        }

        /// <summary>
        /// Each OP service receives an inner control job id and routes it to the E94 job that owns
        /// it, through the handlers at the end of the class.
        /// </summary>
        private void SubscribeOP()
        {
            OP.Subscribe(FADefinitions.OP_SECS_STOP_SERVICE_NAME, StopE94ByInnerCJId);
            OP.Subscribe(FADefinitions.OP_SECS_ABORT_SERVICE_NAME, AbortE94ByInnerCJId);
            OP.Subscribe(FADefinitions.OP_SECS_PAUSE_SERVICE_NAME, PauseE94ByInnerCJId);
            OP.Subscribe(FADefinitions.OP_SECS_RESUME_SERVICE_NAME, ResumeE94ByInnerCJId);
        }
        #endregion 初始化

        #region 对外提供数据服务
        /// <summary>
        /// 获取所有的E94CJ信息，用于对外提供数据服务
        /// </summary>
        /// <returns></returns>
        public List<FAControlJob> GetFAControlJobs()
        {
            List<FAControlJob> fAControlJobs = new List<FAControlJob>();
            // Copies the list under the lock before iterating so a concurrent EnQueue or Dequeue
            // cannot break the copy or the foreach.
            List<E94ControlJob> e94ControlJobs;
            lock (controlJobQueue)
                e94ControlJobs = controlJobQueue.ToList();
            foreach (E94ControlJob job in e94ControlJobs)
            {
                FAControlJob fAControlJob = new FAControlJob();
                fAControlJob.ObjectId = job.ObjectId;
                fAControlJob.StartMethod = job.StartMethod;
                fAControlJob.ControlState = job.State.ToString();
                fAControlJob.CreateTime = job.CreateTime;
                fAControlJob.StartTime = job.StartTime;
                fAControlJob.CompleteTime = job.CompleteTime;
                // Each job becomes one FAControlJob. CarrierIds joins CarrierInputSpec with
                // commas, so carriers C1 and C2 give "C1,C2", and ControlState is the job's State
                // as text.
                fAControlJob.CarrierIds = string.Join(",", job.CarrierInputSpec.ToArray());
                fAControlJobs.Add(fAControlJob);
            }
            return fAControlJobs;
        }

        /// <summary>
        /// 获取所有的E40CJ信息，供FA模块使用
        /// </summary>
        /// <returns></returns>
        public List<FAProcessJob> GetFAProcessJobs()
        {
            List<FAProcessJob> fAProcessJobs = new List<FAProcessJob>();
            // Maps every process job that the E40 manager returns, not only the ones owned by a
            // queued control job.
            List <E40ProcessJob> e40ProcessJobs = E40ProcessJobManager.Instance.GetAllProcessJobs();
            foreach (E40ProcessJob job in e40ProcessJobs)
            {
                FAProcessJob fAProcessJob = new FAProcessJob();
                fAProcessJob.ObjectId = job.ObjId;
                // Only the first carrier slot's carrier id is reported, so each process job needs
                // at least one slot here.
                fAProcessJob.CarrierId = job.CarrierSlots[0].CarrierId;
                fAProcessJob.RecID = job.RecipeId;
                fAProcessJob.ProcessState = job.ProcessJobState.ToString();
                fAProcessJob.CreateTime = job.CreateTime;
                fAProcessJob.StartTime = job.StartTime;
                fAProcessJob.CompleteTime = job.EndTime;

                fAProcessJobs.Add(fAProcessJob);
            }
            return fAProcessJobs;
        }
        #endregion 对外提供数据服务

        /// <summary>
        /// E94CJ定期更新任务
        /// </summary>
        private bool UpdateE94ControlState()
        {
            // Each tick does one of two things. With a current job, it dequeues that job once its
            // business reports Completed; with no current job, it selects the head if the head's
            // State is Queued. For example, queue [A, B] with no current job selects A; later
            // ticks wait until A's business is Completed, Dequeue(A) then clears the current id,
            // and the following tick selects B.
            if (!string.IsNullOrWhiteSpace(currentCtrolJobId))
            {
                // The dictionary indexer throws for an unregistered id, so the current id must
                // name a job still in the dictionary. Dequeue and Remove clear it when they remove
                // that job.
                E94ControlJobBusiness business = ctrolJobBussinessQueue[currentCtrolJobId];
                if (business != null && business.State == E94ControlJobState.Completed)
                {
                    // Dequeue succeeds only when the current job is at the head.
                    // SelectParticularControlToSelected keeps it there by inserting other jobs
                    // behind it.
                    Dequeue(currentCtrolJobId);
                }
            }
            else
            {
                // The head's own State is checked here, not its business state. A head in any
                // other state is left alone and checked again on the next tick.
                E94ControlJob job = Peek();
                if (job != null && job.State == E94ControlJobState.Queued)
                {
                    Selected(job);
                }
            }
            return true;
        }

        /// <summary>
        /// Called only from the tick, for a head whose State is Queued. A job with no registered
        /// business is skipped.
        /// </summary>
        private void Selected(E94ControlJob job)
        {
            if (!ctrolJobBussinessQueue.ContainsKey(job.ObjectId))
                return;

            // Set before business.Selected(). A machine that has not handled its Queue message yet
            // rejects the Select trigger; the job is then not current and the next tick tries again.
            currentCtrolJobId = job.ObjectId;
            E94ControlJobBusiness business = ctrolJobBussinessQueue[job.ObjectId];
            if (!business.Selected())
                currentCtrolJobId = string.Empty;
        }

        #region 外部接口

        /// <summary>
        /// Only validates; the caller must call EnQueue afterwards to add the job. The checks run
        /// in order, and the first failure sets reason: null job, ObjectId already registered, no
        /// carriers, no processing rules, a carrier already used by a queued job, a process job
        /// unknown to the E40 manager or past WAITING_FOR_START, and finally a full queue.
        /// </summary>
        public bool CheckEnqueue(E94ControlJob controlJob, out string reason)
        {
            reason = string.Empty;
            if (controlJob == null)
            {
                reason = "Parameter is null.";
                return false;
            }
            if (ctrolJobBussinessQueue.ContainsKey(controlJob.ObjectId))
            {
                reason = "The control job id " + controlJob.ObjectId + " is duplicated";
                return false;
            }
            if (controlJob.CarrierInputSpec.Count == 0)
            {
                reason = "The control job: " + controlJob.ObjectId + " carrier count is 0.";
                return false;
            }
            if (controlJob.ProcessingCtrlSpec.Count == 0)
            {
                reason = "The control job: " + controlJob.ObjectId + " process job rule count is 0.";
                return false;
            }
            if (!ValidateE87Carriers(controlJob.CarrierInputSpec, out reason))
            {
                return false;
            }
            E40ProcessJobManager e40 = E40ProcessJobManager.Instance;
            for (int i = 0; i < controlJob.ProcessingCtrlSpec.Count; i++)
            {
                E94ProcessJobRule processJobRule = controlJob.ProcessingCtrlSpec[i];

                if (!e40.IsContained(processJobRule.ProcessJobId))
                {
                    reason = "The control job: " + controlJob.ObjectId + " process job id " + processJobRule.ProcessJobId + " not exist.";
                    return false;
                }
                E40ProcessJob pJob = E40ProcessJobManager.Instance.GetProcessJobById(processJobRule.ProcessJobId);
                // Relies on the enum's numeric order: any state declared after WAITING_FOR_START
                // is refused, so reordering E40ProcessJobState changes this rule.
                if (pJob.ProcessJobState > E40ProcessJobState.WAITING_FOR_START)
                {
                    reason = "The control job: " + controlJob.ObjectId + " process job id " + processJobRule.ProcessJobId + " is " + pJob.ProcessJobState.ToString() + "!";
                    return false;
                }
            }
            // The capacity test is the last check, and it takes the queue lock just to read Count.
            lock (controlJobQueue)
            {
                if (controlJobQueue.Count >= capacity)
                {
                    reason = "Control job queue is full";
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Collects the carrier ids of every job in the queue under the lock, then tests the
        /// requested ids in order. For example, a queued job holding C1 and C2 and a new job asking
        /// for C2 and C3 fails on C2. Jobs already removed from the queue no longer block their
        /// carriers.
        /// </summary>
        private bool ValidateE87Carriers(List<string> carriers, out string reason)
        {
            reason = string.Empty;
            List<string> carrierIds = new List<string>();
            lock (controlJobQueue)
            {
                foreach (E94ControlJob job in controlJobQueue)
                {
                    carrierIds.AddRange(job.CarrierInputSpec);
                }
            }
            for (int i = 0; i < carriers.Count; i++)
            {
                if (carrierIds.Contains(carriers[i]))
                {
                    reason = "Carrier id " + carriers[i] + " has assigned to a control job.";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 获取队首对象
        /// </summary>
        /// <returns>队首对象</returns>
        public E94ControlJob Peek()
        {
            // Returns the head without removing it, or null when the queue is empty.
            lock (controlJobQueue)
            {
                if (controlJobQueue.Count == 0)
                {
                    return null;
                }
                else
                {
                    return controlJobQueue[0];
                }
            }
        }

        /// <summary>
        /// 进入队列
        /// </summary>
        /// <param name="controlJob"></param>
        public void EnQueue(E94ControlJob controlJob)
        {
            // Builds the business, registers it, posts Queue and appends the job all under the
            // queue lock. As a result, the tick's Peek cannot return this job before its business
            // is in the dictionary.
            lock (controlJobQueue)
            {
                E94ControlJobBusiness business = new E94ControlJobBusiness(controlJob);
                ctrolJobBussinessQueue.TryAdd(controlJob.ObjectId, business);
                business.Queued();
                controlJobQueue.Add(controlJob);
            }
        }

        /// <summary>
        /// 取消选取
        /// 队首对象与请求的ID一致且处于选取状态时移到队尾，否则返回false
        /// </summary>
        /// <param name="e94CJId"></param>
        public bool DeSelected(string e94CJId, out string reason)
        {
            // Only the selected head can be deselected. The job keeps its business and its
            // carriers and moves to the tail of the queue.
            if (controlJobQueue.Count == 0)
            {
                reason = "Control job queue is empty";
                return false;
            }
            reason = string.Empty;
            lock (controlJobQueue)
            {
                E94ControlJob controlJob = controlJobQueue[0];
                if (controlJob.ObjectId != e94CJId)
                {
                    reason = "Current control job object id " + controlJob.ObjectId + " is not consistent with requesting control job object id " + e94CJId + ".";
                    return false;
                }
                if (controlJob.State != E94ControlJobState.Seleced)
                {
                    reason = string.Format("Can not proceed da, control job {0}, state {1}", controlJob.ObjectId, controlJob.State.ToString());
                    return false;
                }
                // Rotation example: [A, B, C] with A selected becomes [B, C, A]. The job's State
                // is set to Queued directly, DeSelect is posted to its business, and clearing the
                // current id lets the next tick select B if B is Queued.
                controlJobQueue.RemoveAt(0);
                controlJobQueue.Add(controlJob);
                controlJob.State = E94ControlJobState.Queued;

                E94ControlJobBusiness business = ctrolJobBussinessQueue[controlJob.ObjectId];
                if (business != null)
                {
                    business.Delected();
                }

                currentCtrolJobId = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// 出队列
        /// 队首对象与请求的ID一致时出队列，否则返回false
        /// </summary>
        /// <param name="e94CJId"></param>
        public bool Dequeue(string e94CJId)
        {
            // Removal works on the head only: an empty queue or a different head is logged and
            // returns false without touching the dictionary.
            lock (controlJobQueue)
            {
                string msg = string.Empty;
                if (controlJobQueue.Count == 0)
                {
                    msg = "Control job queue is empty";
                    Singleton<HsmsLogMamager>.Instance.Error(msg);
                    return false;
                }
                E94ControlJob controlJob = controlJobQueue[0];
                if (controlJob.ObjectId != e94CJId)
                {
                    msg = "Current control job object id " + controlJob.ObjectId + " is not consistent with requesting control job object id " + e94CJId + ".";
                    Singleton<HsmsLogMamager>.Instance.Error(msg);
                    return false;
                }
                // Removes the list entry, removes the business from the dictionary, posts Delete
                // to that business, and drops the carrier-control-job link for this id. It then
                // clears the current id whether or not this job was current.
                controlJobQueue.RemoveAt(0);
                E94ControlJobBusiness business;
                ctrolJobBussinessQueue.TryRemove(e94CJId, out business);
                business.Delete();
                Singleton<E94CarrierControlJobManager>.Instance.RemoveE94ControlJob(e94CJId);
                currentCtrolJobId = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// 将队列中的对象取消
        /// </summary>
        ///<param name="e94CJId"></param>
        public bool Remove(string e94CJId, out string reason)
        {
            // Unlike Dequeue, Remove works at any position, but only for a job whose State is
            // Queued. A selected job can be removed only after DeSelected returns it to Queued.
            reason = string.Empty;
            if (controlJobQueue.Count == 0)
            {
                reason = "Control job queue is empty";
                return false;
            }
            lock (controlJobQueue)
            {
                // GetE94ControlJob throws for an unregistered id, so e94CJId must belong to a
                // known job.
                E94ControlJob controlJob = GetE94ControlJob(e94CJId);
                if (controlJob.State != E94ControlJobState.Queued)
                {
                    reason = string.Format("Can not perform cancel operation, control job {0} is {1}.", controlJob.ObjectId, controlJob.State);
                    return false;
                }
                controlJobQueue.Remove(controlJob);
                E94ControlJobBusiness business;
                ctrolJobBussinessQueue.TryRemove(e94CJId, out business);
                business.Delete();
                Singleton<E94CarrierControlJobManager>.Instance.RemoveE94ControlJob(e94CJId);
                if (currentCtrolJobId == e94CJId)
                    currentCtrolJobId = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// E94CJ是否存在
        /// </summary>
        public bool IsControlJobExist(string e94CJId)
        {
            // Reads the business dictionary, which EnQueue fills and Dequeue and Remove empty.
            return ctrolJobBussinessQueue.ContainsKey(e94CJId);
        }

        /// <summary>
        /// 把特定的jobid设置为队首状态，用于直接开始执行手动选择的jobid
        /// </summary>
        /// <param name="controlJob"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public bool SelectParticularControlToSelected(E94ControlJob controlJob, out string reason)
        {
            reason = string.Empty;
            lock (controlJobQueue)
            {
                // Moves the matching job to the head, or right behind a current job that holds the
                // head, without changing any state. It takes effect on the next tick only if no job
                // is current and the moved job is in the Queued state.
                int i = controlJobQueue.FindIndex((E94ControlJob item) => item.ObjectId == controlJob.ObjectId);
                // Matching is by ObjectId; an id that is not in the queue leaves the queue
                // unchanged.
                if (i == -1)
                {
                    reason = "Can not find ProcessJob " + controlJob.ObjectId + " want to start.";
                    return false;
                }
                controlJobQueue.RemoveAt(i);
                // Example: queue [A, B, C] with A current and C requested becomes [A, C, B]; with
                // no current job it becomes [C, A, B]. The object passed in is inserted, not the
                // list element that was found by id.
                controlJobQueue.Insert(controlJobQueue.Count > 0 && controlJobQueue[0].ObjectId == currentCtrolJobId ? 1 : 0, controlJob);
            }
            return true;

        }

        private int GetControlJobsCount()
        {
            lock (controlJobQueue)
            {
                return controlJobQueue.Count;
            }
        }

        /// <summary>
        /// InnerCJ全部执行完毕
        /// </summary>        
        public void CompleteControlJob(string e94CJId)
        {
            // Posts JobComplete to the business. Once that business reports Completed while the
            // job is current, the next tick dequeues it. An unregistered id throws at the indexer.
            E94ControlJobBusiness business = ctrolJobBussinessQueue[e94CJId];
            if (business != null)
            {
                business.Complete();
            }
        }

        /// <summary>
        /// 获取指定ID的E94CJ对象
        /// </summary>
        /// <returns>E94CJ对象</returns>
        public E94ControlJob GetE94ControlJob(string e94CJId)
        {
            // Looks the job up through its business, so only jobs added by EnQueue and not yet
            // removed are found; any other id throws KeyNotFoundException.
            return ctrolJobBussinessQueue[e94CJId].ControlJob;
        }

        /// <summary>
        /// Unlike the other commands, this one gates on the business state (WaitingForStart) and
        /// reports an unknown id through reason instead of throwing. On success, Start posts the
        /// StartJob trigger because isAuto is false.
        /// </summary>
        public bool StartJob(string e94CJId, out string reason)
        {
            ctrolJobBussinessQueue.TryGetValue(e94CJId, out E94ControlJobBusiness business);
            if (business != null)
            {
                if (business.State != E94ControlJobState.WaitingForStart)
                {
                    reason = string.Format("ControlJob {0} Current State {1}, Can Not Start!", e94CJId, business.State);
                    return false;
                }
                return business.Start(false, out reason);
            }
            reason = "Can not find the control job " + e94CJId + ",please try again!";
            return false;
        }

        /// <summary>
        /// Requires the job's State to be Executing, then stops every inner control job except
        /// exInnerCJId, and finally calls the business Stop, which posts StopJob and dequeues the
        /// job's process jobs. For example, inner jobs [I1, I2, I3] with exInnerCJId I2 stop only
        /// I1 and I3. A failure on I1 returns false before I3 is stopped and before the business is
        /// told.
        /// </summary>
        public bool StopJob(string e94CJId, out string reason, string exInnerCJId = "")
        {
            reason = string.Empty;
            if (!GetConrolJobByState(e94CJId, E94ControlJobState.Executing, out reason))
                return false;

            //找出所有的innerCJ
            List<string> innerCJIds = Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJListByE94CJ(e94CJId);
            if (innerCJIds == null || innerCJIds.Count == 0)
            {
                reason = e94CJId + "Do not exist innerCJ,Stop is Failed!";
                return false;
            }

            for (int i = 0; i < innerCJIds.Count; i++)
            {
                // When called from an OP handler, exInnerCJId is the inner job that raised the
                // request, and it is skipped here. The empty default skips nothing unless an inner
                // id is itself empty.
                if (innerCJIds[i] == exInnerCJId) continue;

                bool res = Singleton<SecGemApplication>.Instance.EquipmentCommand.StopControlJob(innerCJIds[i]);
                if (!res)
                {
                    reason = "InnerCJ[" + innerCJIds[i] + "] Stop is Abnormal!";
                    return false;
                }
            }

            E94ControlJobBusiness business = ctrolJobBussinessQueue[e94CJId];
            if (business != null)
            {
                business.Stop();
            }
            return true;
        }

        /// <summary>
        /// Abort is allowed from Executing or WaitingForStart and otherwise follows StopJob. Every
        /// inner job except exInnerCJId is aborted in order, the first failure returns false, and
        /// the business Abort then posts AbortJob and dequeues the process jobs.
        /// </summary>
        public bool AbortJob(string e94CJId, out string reason, string exInnerCJId = "")
        {
            reason = string.Empty;

            E94ControlJob controlJob = E94ControlJobManager.Instance.GetE94ControlJob(e94CJId);
            if (controlJob.State != E94ControlJobState.Executing && controlJob.State != E94ControlJobState.WaitingForStart)
            {
                reason = string.Format("ControlJob {0} Current State {1}, Can Not Abort!", controlJob.ObjectId, controlJob.State);
                return false;
            }

            //找出所有的innerCJ
            List<string> innerCJIds = Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJListByE94CJ(e94CJId);
            if (innerCJIds == null || innerCJIds.Count == 0)
            {
                reason = e94CJId + "Do not exist innerCJ,Stop is Failed!";
                return false;
            }

            for (int i = 0; i < innerCJIds.Count; i++)
            {
                if (innerCJIds[i] == exInnerCJId) continue;

                bool res = Singleton<SecGemApplication>.Instance.EquipmentCommand.AbortControlJob(innerCJIds[i]);
                if (!res)
                {
                    reason = "InnerCJ[" + innerCJIds[i] + "] Abort is Abnormal!";
                    return false;
                }
            }
            E94ControlJobBusiness business = ctrolJobBussinessQueue[e94CJId];
            if (business != null)
            {
                business.Abort();
            }
            return true;
        }

        /// <summary>
        /// Requires Executing, pauses each inner job except exInnerCJId in order, stops at the
        /// first failure, and only then posts PauseJob to the business.
        /// </summary>
        public bool PauseJob(string e94CJId, out string reason, string exInnerCJId = "")
        {
            reason = string.Empty;
            if (!GetConrolJobByState(e94CJId, E94ControlJobState.Executing, out reason))
                return false;

            //找出所有的innerCJ
            List<string> innerCJIds = Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJListByE94CJ(e94CJId);
            if (innerCJIds == null || innerCJIds.Count == 0)
            {
                reason = e94CJId + "Do not exist innerCJ,Stop is Failed!";
                return false;
            }

            for (int i = 0; i < innerCJIds.Count; i++)
            {
                if (innerCJIds[i] == exInnerCJId) continue;

                bool res = Singleton<SecGemApplication>.Instance.EquipmentCommand.PauseControlJob(innerCJIds[i]);
                if (!res)
                {
                    reason = "InnerCJ[" + innerCJIds[i] + "] Pause is Abnormal!";
                    return false;
                }
            }

            E94ControlJobBusiness business = ctrolJobBussinessQueue[e94CJId];
            if (business != null)
            {
                business.Paused();
            }
            return true;
        }

        /// <summary>
        /// The counterpart of PauseJob: it requires Paused, resumes each inner job except
        /// exInnerCJId, and then posts ResumeJob.
        /// </summary>
        public bool ResumeJob(string e94CJId, out string reason, string exInnerCJId = "")
        {
            reason = string.Empty;
            if (!GetConrolJobByState(e94CJId, E94ControlJobState.Paused, out reason))
                return false;

            //找出所有的innerCJ
            List<string> innerCJIds = Singleton<E94CarrierControlJobManager>.Instance.GetInnerCJListByE94CJ(e94CJId);
            if (innerCJIds == null || innerCJIds.Count == 0)
            {
                reason = e94CJId + "Do not exist innerCJ,Stop is Failed!";
                return false;
            }

            for (int i = 0; i < innerCJIds.Count; i++)
            {
                if (innerCJIds[i] == exInnerCJId) continue;

                bool res = Singleton<SecGemApplication>.Instance.EquipmentCommand.ResumeControlJob(innerCJIds[i]);
                if (!res)
                {
                    reason = "InnerCJ[" + innerCJIds[i] + "] Resume is Abnormal!";
                    return false;
                }
            }

            E94ControlJobBusiness business = ctrolJobBussinessQueue[e94CJId];
            if (business != null)
            {
                business.Resume();
            }
            return true;
        }

        /// <summary>
        /// Compares the job's own State for exact equality with the required state.
        /// GetE94ControlJob throws first if the id is unknown.
        /// </summary>
        private bool GetConrolJobByState(string e94CJId, E94ControlJobState state, out string reason)
        {
            reason = string.Empty;
            E94ControlJob controlJob = E94ControlJobManager.Instance.GetE94ControlJob(e94CJId);
            if (controlJob.State != state)
            {
                reason = string.Format("ControlJob {0} Current State {1}, So Can Not Operation {2}!",
                    controlJob.ObjectId, controlJob.State, state);
                return false;
            }

            return true;
        }
        #endregion 外部接口

        #region Service

        /// <summary>
        /// Handles an OP stop: args[0] is an inner control job id, which is mapped to its E94 job,
        /// and an unmapped id does nothing. The handler returns true whatever StopJob returns, and
        /// the reason is dropped.
        /// </summary>
        private bool StopE94ByInnerCJId(string s, object[] args)
        {
            string innerCJId = args[0].ToString();

            string e94CJId = Singleton<E94CarrierControlJobManager>.Instance.GetE94CJByInnerCJ(innerCJId);

            if (!string.IsNullOrEmpty(e94CJId))
            {
                StopJob(e94CJId, out string reason, innerCJId);
            }
            return true;
        }

        /// <summary>
        /// Same flow as the stop handler, for abort. AbortJob also accepts a job that is still
        /// WaitingForStart.
        /// </summary>
        private bool AbortE94ByInnerCJId(string s, object[] args)
        {
            string innerCJId = args[0].ToString();

            string e94CJId = Singleton<E94CarrierControlJobManager>.Instance.GetE94CJByInnerCJ(innerCJId);

            if (!string.IsNullOrEmpty(e94CJId))
            {
                AbortJob(e94CJId, out string reason, innerCJId);
            }
            return true;
        }

        /// <summary>
        /// Same flow as the stop handler, for pause; the owning job must be Executing for anything
        /// to happen.
        /// </summary>
        private bool PauseE94ByInnerCJId(string s, object[] args)
        {
            string innerCJId = args[0].ToString();

            string e94CJId = Singleton<E94CarrierControlJobManager>.Instance.GetE94CJByInnerCJ(innerCJId);

            if (!string.IsNullOrEmpty(e94CJId))
            {
                PauseJob(e94CJId, out string reason, innerCJId);
            }
            return true;
        }

        /// <summary>
        /// Same flow as the stop handler, for resume; the owning job must be Paused for anything to
        /// happen.
        /// </summary>
        private bool ResumeE94ByInnerCJId(string s, object[] args)
        {
            string innerCJId = args[0].ToString();

            string e94CJId = Singleton<E94CarrierControlJobManager>.Instance.GetE94CJByInnerCJ(innerCJId);

            if (!string.IsNullOrEmpty(e94CJId))
            {
                ResumeJob(e94CJId, out string reason, innerCJId);
            }
            return true;
        }
        #endregion Service
    }
}
