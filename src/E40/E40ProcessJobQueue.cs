/*
 * Holds up to ten process jobs in arrival order behind one lock; every read or change of the list
 * happens under m_lockObj. Add does not enforce the limit. The limit holds only because
 * E40ProcessJobManager.CheckEnqueue compares the requested count with GetSpace before Enqueue
 * adds.
 */
using System.Collections.Generic;
using System.Linq;
using SecsGem.Core.Application.E40.Model;

namespace SecsGem.Core.Application.E40
{
    /// <summary>
    /// E40 ProcessJob 队列
    /// </summary>
    public class E40ProcessJobQueue
    {
        #region 成员变量

        /// <summary>
        /// 最大调度数量
        /// </summary>
        private const int m_cMaxProcessJobCount = 10;

        /// <summary>
        /// 调度队列锁
        /// </summary>
        private object m_lockObj = new object();

        /// <summary>
        /// 调度队列
        /// </summary>
        private List<E40ProcessJob> m_processJobQueue = new List<E40ProcessJob>(m_cMaxProcessJobCount);

        #endregion

        #region 公共方法

        public ushort GetSpace()
        {
            lock (m_lockObj)
            {
                // Free places are the limit minus the stored count: with 7 jobs stored, space is
                // 3.
                return (ushort)(m_cMaxProcessJobCount - m_processJobQueue.Count);
            }
        }

        public void Add(E40ProcessJob job)
        {
            lock (m_lockObj)
            {
                m_processJobQueue.Add(job);
            }
        }

        public List<E40ProcessJob> GetAllJobs()
        {
            lock (m_lockObj)
            {
                // Returns a copy taken under the lock, so callers can use it without holding the
                // lock.
                return m_processJobQueue.ToList();
            }
        }

        public E40ProcessJob Peek()
        {
            lock (m_lockObj)
            {
                if (m_processJobQueue.Count == 0)
                    return null;

                return m_processJobQueue[0];
            }
        }

        /// <summary>
        /// Removes and returns the oldest job at index 0, or returns null when the list is empty.
        /// </summary>
        public E40ProcessJob Dequeue()
        {
            lock (m_lockObj)
            {
                if (m_processJobQueue.Count == 0)
                    return null;
                var process = m_processJobQueue[0];
                m_processJobQueue.RemoveAt(0);
                return process;
            }
        }

        public void Delete(E40ProcessJob job)
        {
            lock (m_lockObj)
            {
                // Matching uses List.Contains and Remove, which rely on the job's Equals. A job
                // not in the list is ignored.
                if (m_processJobQueue.Contains(job))
                {
                    m_processJobQueue.Remove(job);
                }
            }
        }

        #endregion

    }
}
