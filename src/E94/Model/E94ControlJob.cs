/*
 * Holds a control job as the host defines it. The control-job service reads only ObjectId,
 * CarrierInputSpec and the process job ids in ProcessingCtrlSpec. ObjectType is fixed to
 * "ControlJob" and has no setter. The list properties have no initial value, so they stay null
 * until they are assigned.
 */
using System;
using System.Collections.Generic;


namespace SecsGem.Core.Application.E94.Model
{
    public class E94ControlJob
    {
        private readonly string objectType = "ControlJob";
        public string ObjectId { get; set; }

        public string ObjectType
        {
            get { return objectType; }
        }

        public string CurrentProcessJobId { get; set; }

        public string DataCollectionPlan { get; set; }

        /// <summary>
        /// 需要启动的CarrierID列表
        /// </summary>
        public List<string> CarrierInputSpec { get; set; }

        public List<E94MaterialOutMap> MtrlOutSpec { get; set; }
        /// <summary>
        /// 作为外部调用输入变量，传输每个载体系统的物料状态（Spec.26 SSTG-009 v2.5）
        /// </summary>
        public List<E94MaterialOutStatus> MtrlOutByStatus { get; set; }

        public List<int> PauseEvent { get; set; }

        public List<E94ProcessJobRule> ProcessingCtrlSpec { get; set; }

        public E94ProcessOrderMgmt ProcessOrderMgmt { get; set; }

        /// <summary>
        /// 是否立即开始
        /// </summary>
        public bool StartMethod { get; set; }

        public E94ControlJobState State { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime CompleteTime { get; set; }
    }
}
