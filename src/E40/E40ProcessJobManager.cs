/*
 * Keeps host-created process jobs in three structures that must change together: a map by job ID,
 * an index from carrier ID to its jobs, and an E40ProcessJobQueue that bounds how many jobs may
 * exist. Enqueue and Dequeue do no checks of their own, so callers run CheckEnqueue before Enqueue
 * and CheckDequeue before Dequeue. Lookups read the ID map. Commands on a job are forwarded to the
 * application's equipment command object.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.RT.RecipeCenter;
using Aitex.Core.Util;
using SecsGem.Core.Application.E40.Model;

namespace SecsGem.Core.Application.E40
{
    /// <summary>
    /// E40 Process Job Manager
    /// </summary>
    public class E40ProcessJobManager : Singleton<E40ProcessJobManager>
    {
        #region 成员变量

        /// <summary>
        /// E40ProcessJob
        /// </summary>
        private ConcurrentDictionary<string, E40ProcessJob> m_processJobs = new ConcurrentDictionary<string, E40ProcessJob>();

        /// <summary>
        /// E40ProcessJob attach to CarrierId
        /// </summary>
        private ConcurrentDictionary<string, List<E40ProcessJob>> m_processJobDicByCarrier =new ConcurrentDictionary<string, List<E40ProcessJob>>();

        /// <summary>
        /// E40ProcessJob Queue
        /// </summary>
        private readonly E40ProcessJobQueue m_processJobQueue = new E40ProcessJobQueue();

        #endregion

        #region 公共方法

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned: null job, too few free
        /// places for enqueueCount jobs, ID already stored, then recipe ID missing from the recipe
        /// manager's sequence names. With 0 free places the reason is the space message, even if
        /// the ID is also a duplicate.
        /// </summary>
        public bool CheckEnqueue(E40ProcessJob job, int enqueueCount, out string reason)
        {
            reason = string.Empty;

            if (job == null)
            {
                reason = "ProcessJob is null";
                return false;
            }

            ushort remainderSpace = GetProcessJobSpace();
            if (enqueueCount > remainderSpace)
            {
                reason = "No Space For Add ProcessJob";
                return false;
            }

            if (m_processJobs.ContainsKey(job.ObjId))
            {
                reason = "ProcessJob " + job.ObjId + " is already exists!";
                return false;
            }

            var recipeList = RecipeFileManager.Instance.GetSequenceNameList();
            if (!recipeList.Contains(job.RecipeId))
            {
                reason = "ProcessJob " + job.ObjId + " RecipeID :" + job.RecipeId + " is not exist!";
                return false;
            }

            return true;
        }

        public void Enqueue(E40ProcessJob job)
        {
            m_processJobQueue.Add(job);
            m_processJobs.TryAdd(job.ObjId, job);
            // Only a job with exactly one carrier slot entry is indexed by carrier. A job with
            // none or several entries stays reachable by ID only.
            string carrierId = (job.CarrierSlots != null && job.CarrierSlots.Count == 1) ? job.CarrierSlots[0].CarrierId : string.Empty;
            if (!string.IsNullOrEmpty(carrierId))
            {
                AddProcessJobDic(carrierId, job);
            }
        }

        /// <summary>
        /// Adds the job to the carrier's list unless a job with the same ID is already in it. A
        /// carrier seen for the first time gets a new list.
        /// </summary>
        private void AddProcessJobDic(string key, E40ProcessJob job)
        {
            if (m_processJobDicByCarrier.ContainsKey(key))
            {
                var jobList = m_processJobDicByCarrier[key];
                var f = jobList.Find(item => item.ObjId == job.ObjId);
                if (f == null)
                {
                    jobList.Add(job);
                }
            }
            else
            {
                var jobList = new List<E40ProcessJob>();
                jobList.Add(job);
                m_processJobDicByCarrier.TryAdd(key, jobList);
            }
        }

        public List<E40ProcessJob> GetAllProcessJobs()
        {
            // Returns a new list, so callers can iterate while jobs are added or removed.
            // ConcurrentDictionary gives the values in no particular order.
            return m_processJobs.Values.ToList();
        }

        public ushort GetProcessJobSpace()
        {
            return m_processJobQueue.GetSpace();
        }

        public bool CheckDequeue(string jobId, out string reason)
        {
            reason = string.Empty;
            // Succeeds only for a stored job in a state allowed by CheckProcessJobState. Otherwise
            // reason names the job and says whether it is missing or in the wrong state.
            if (m_processJobs.ContainsKey(jobId))
            {
                var job = m_processJobs[jobId];
                var chk = CheckProcessJobState(job);
                if (chk)
                    return true;
                else
                {
                    reason = "ProcessJob:" + jobId + " state error";
                    return false;
                }
            }
            else
            {
                reason = "ProcessJob:" + jobId + " not exists";
                return false;
            }
        }

        /// <summary>
        /// Removes the job from the queue, the ID map and the carrier index, in that order. An
        /// unknown ID does nothing.
        /// </summary>
        public void Dequeue(string jobId)
        {
            if (m_processJobs.ContainsKey(jobId))
            {
                var job = m_processJobs[jobId];
                m_processJobQueue.Delete(job);
                m_processJobs.TryRemove(job.ObjId, out job);
                DeleteProcessJobByProcessJobId(jobId);
            }
        }

        private void DeleteProcessJobByProcessJobId(string processJobId)
        {
            // Scans each carrier's list for the job ID. A carrier whose list becomes empty is
            // removed from the index, and that ends the scan.
            var keys = m_processJobDicByCarrier.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                var list = m_processJobDicByCarrier[keys[i]];
                var j = list.Find(item => item.ObjId == processJobId);
                if (j != null)
                {
                    list.Remove(j);
                    if (list.Count==0)
                    {
                        m_processJobDicByCarrier.TryRemove(keys[i], out list);
                        break;
                    }
                }
            }
        }

        private bool CheckProcessJobState(E40ProcessJob job)
        {
            // Jobs that are queued, setting up, waiting for start or paused may be removed. Any
            // other state refuses removal.
            switch (job.ProcessJobState)
            {
                case E40ProcessJobState.QUEUED:
                case E40ProcessJobState.SETTING_UP:
                case E40ProcessJobState.WAITING_FOR_START:
                case E40ProcessJobState.PAUSED:
                    return true;
                default:
                    break;
            }
            return false;
        }

        public bool ExeCommand(E40ProcessJobCommand command, out string reason)
        {
            if (!m_processJobs.ContainsKey(command.ProcessJobId))
            {
                reason = "ProcessJob:" + command.ProcessJobId + " not exists";
                return false;
            }

            // The arguments are the job ID followed by each parameter value in message order: job
            // "PJ1" with two parameters gives { "PJ1", value1, value2 }.
            var paras = new List<object> { command.ProcessJobId };
            paras.AddRange(command.Parameters.Select(para => para.ParameterValue.GetValue()));
            // The result and reason come from the application's equipment command, not from this
            // manager.
            return SecGemApplication.Instance.EquipmentCommand.ExcuteCommand(command.CommandName, paras.ToArray(), out reason);
        }

        public bool IsContained(string processJobId)
        {
            return m_processJobs.ContainsKey(processJobId);
        }

        public List<E40ProcessJob> GetProcessJobByCarrier(string carrierId)
        {
            // Returns the stored list itself rather than a copy, or null for an unknown carrier.
            // Changing the returned list changes the index.
            return m_processJobDicByCarrier.ContainsKey(carrierId) ? m_processJobDicByCarrier[carrierId] : null;
        }

        public E40ProcessJob GetProcessJobById(string processJobId)
        {
            return m_processJobs.ContainsKey(processJobId) ? m_processJobs[processJobId] : null;
        }


        #endregion
    }
}
