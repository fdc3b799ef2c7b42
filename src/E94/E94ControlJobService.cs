/*
 * Turns a host control job into one inner job per carrier after checking that an equipment command
 * exists and that it reports auto mode. It records the outer-to-inner and carrier-to-inner links
 * before asking the equipment command to create each inner job. It gives each inner job only the
 * process jobs that are both on that carrier and named in the control job. When the carrier's slot
 * map and ID are verified, it also tells the equipment which load port holds the job. The other
 * public methods forward to E94ControlJobManager.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Application.E94.Model;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E94
{
    public class E94ControlJobService : Singleton<E94ControlJobService>
    {
        public E94ControlJobService()
        { }

        public bool CreateControlJob(E94ControlJob controlJob, IEquipmentCommand equipmentCommand, out string reason)
        {
            reason = "";
            if (equipmentCommand == null)
            {
                reason = "EquipmentCommand do not registered";
                return false;
            }
            if (!equipmentCommand.CheckAuto())
            {
                reason = "not in auto mode";
                return false;
            }
            // Kept as parallel lists so index i pairs each inner job id with its carrier for the
            // loop further down.
            List<string> e94CJIds = new List<string>();
            List<string> carrierIds = new List<string>();
            // One carrier reuses the control job id as the inner id. Several get suffixed ids:
            // ObjectId "CJ1" with carriers "A" and "B" gives "CJ1-A" and "CJ1-B". An empty list
            // takes the else path and creates nothing.
            if (controlJob.CarrierInputSpec.Count == 1)
            {
                E94CarrierControlJobManager.Instance.AssociateE94CJWithInnerCJ(controlJob.ObjectId, controlJob.ObjectId);
                e94CJIds.Add(controlJob.ObjectId);
                string carrierId = controlJob.CarrierInputSpec[0];
                carrierIds.Add(carrierId);
                E94CarrierControlJobManager.Instance.AssociateCarrierInnerCJ(carrierId, controlJob.ObjectId);
            }
            else
            {
                for (int i = 0; i < controlJob.CarrierInputSpec.Count; i++)
                {
                    string carrierId = controlJob.CarrierInputSpec[i];
                    string innerCjId = controlJob.ObjectId + "-" + carrierId;
                    E94CarrierControlJobManager.Instance.AssociateE94CJWithInnerCJ(controlJob.ObjectId, innerCjId);//记录外部Job和内部Job的映射关系
                    e94CJIds.Add(innerCjId);
                    carrierIds.Add(carrierId);
                    E94CarrierControlJobManager.Instance.AssociateCarrierInnerCJ(carrierId, innerCjId);//记录FoupId与ControlJobId关联关系
                }
            }
            List<string> processJobIds = new List<string>();//记录所有control Job中的process job Id
            for (int i = 0; i < controlJob.ProcessingCtrlSpec.Count; i++)
            {
                processJobIds.Add(controlJob.ProcessingCtrlSpec[i].ProcessJobId);
            }
            for (int i = 0; i < e94CJIds.Count; i++)
            {
                GetPortByCarrierIdAndUpdate(e94CJIds[i], carrierIds[i], processJobIds, equipmentCommand);
                UpdateRecipeNameToLoadPort(carrierIds[i], e94CJIds[i]);
            }
            // Returns true once the loop ends, because no result from the per-carrier calls is
            // checked.
            return true;
        }

        /// <summary>
        /// Uses the application's registered EquipmentCommand rather than the one passed to
        /// CreateControlJob. Does nothing unless the carrier is tied to a port and both slot-map
        /// and ID verification are OK.
        /// </summary>
        private void UpdateRecipeNameToLoadPort(string carrierId, string innerE94CJId)
        {
            E87LoadPort loadPort = GetLoadPortByCarrierId(carrierId);
            if (loadPort != null)
            {
                var carrier = Singleton<E87CarrierManager>.Instance.GetCarrier(carrierId);
                if (carrier != null && carrier.SlotMapStatus == SecsGem.Core.Application.E87.EnumData.SlotMapStatus.VerificationOk && carrier.CarrierIdStatus == SecsGem.Core.Application.E87.EnumData.CarrierIdStatus.IdVerificationOk)
                {
                    Singleton<SecGemApplication>.Instance.EquipmentCommand.UpdateControlJobModule(innerE94CJId, loadPort.Name);
                }
            }
        }

        private E87LoadPort GetLoadPortByCarrierId(string carrierId)
        {
            // For a carrier with no port link this yields 0, so the lookup uses port 0, and the
            // null check in the caller covers a missing port.
            int portId = Singleton<E87AssociateManager>.Instance.CarrierHasBeenAssociatedLoadPort(carrierId);
            return Singleton<E87LoadPortManager>.Instance.GetLoadPort(portId);
        }

        private void GetPortByCarrierIdAndUpdate(string e94CJId, string carrierId, List<string> processJobIds, IEquipmentCommand equipmentCommand)
        {
            List<string> listProcessJobIds = FindProcessJobByCarrier(carrierId, processJobIds);
            equipmentCommand.CreateControlJob(e94CJId, carrierId, listProcessJobIds);
        }

        /// <summary>
        /// 获取FOUP上需要执行的ProcessJob
        /// </summary>
        private List<string> FindProcessJobByCarrier(string carrierId, List<string> processJobIds)
        {
            // Keeps the carrier's own order and drops jobs not in this control job. For carrier
            // jobs PJ1, PJ2, PJ3 and control-job jobs PJ3, PJ1, the result is PJ1, PJ3.
            List<E40ProcessJob> carrierProcessJobs = E40ProcessJobManager.Instance.GetProcessJobByCarrier(carrierId);
            List<string> listProcessJobIds = new List<string>();
            for (int i = 0; i < carrierProcessJobs.Count; i++)
            {
                if (processJobIds.Contains(carrierProcessJobs[i].ObjId))
                {
                    listProcessJobIds.Add(carrierProcessJobs[i].ObjId);
                }
            }
            return listProcessJobIds;
        }

        public bool StartJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.StartJob(e94CJId, out reason);
        }

        /// <summary>
        /// Stop, pause and resume pass an empty third argument, while abort forwards the caller's
        /// exInnerCJId, which also defaults to empty.
        /// </summary>
        public bool StopJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.StopJob(e94CJId, out reason, "");
        }

        public bool AbortJob(string e94CJId, out string reason, string exInnerCJId = "")
        {
            return E94ControlJobManager.Instance.AbortJob(e94CJId, out reason, exInnerCJId);
        }

        public bool PauseJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.PauseJob(e94CJId, out reason, "");
        }

        public bool ResumeJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.ResumeJob(e94CJId, out reason, "");
        }

        public bool DeSelectJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.DeSelected(e94CJId, out reason);
        }

        public bool CancelJob(string e94CJId, out string reason)
        {
            return E94ControlJobManager.Instance.Remove(e94CJId, out reason);
        }
    }
}
