/*
 * Creates process jobs requested by the host. A job must pass the validity rules here and the
 * manager's enqueue checks, and then the equipment must accept it. Only after that is it
 * timestamped, stored in E40ProcessJobManager and matched against the E87 slot map of its
 * carrier's load port. Each failing step stops the sequence and leaves its message in reason.
 */
using System;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Application.Utility;
using SecsGem.Core.E40;
using SecsGem.Hsms.Core;

namespace SecsGem.Core.Application.E40
{
    /// <summary>
    /// E40 ProcessJob Subset 服务
    /// </summary>
    public class E40ProcessJobService : Singleton<E40ProcessJobService>
    {
        #region 公共方法

        /// <summary>
        /// 手动建立ProcessJob
        /// </summary>
        /// <returns></returns>
        public bool CreateProcessJob(E40ProcessJob processJob, IEquipmentCommand equipmentCommand, out string reason)
        {
            // Validation runs first so that the single carrier read below is guaranteed to exist.
            if (!CheckProcessJobValid(processJob, out reason))
                return false;

            if (equipmentCommand == null)
            {
                reason = "Command Error";
                return false;
            }

            // CheckProcessJobValid has ensured exactly one carrier slot entry, so index 0 is the
            // job's only carrier.
            string carrierId = processJob.CarrierSlots[0].CarrierId;
            var slotArray = processJob.CarrierSlots[0].Slots;
            // A count of 1 checks space for this job alone.
            var ret = E40ProcessJobManager.Instance.CheckEnqueue(processJob, 1, out reason);
            if (ret)
            {
                // The job is stored only after the equipment accepts it, so a refused job leaves
                // nothing in the manager.
                ret = equipmentCommand.CreateProcessJob(processJob.ObjId, processJob.RecipeId, carrierId, out reason);
                if (ret)
                {
                    processJob.CreateTime = DateTime.Now;

                    E40ProcessJobManager.Instance.Enqueue(processJob);

                    // A missing load port or a slot map mismatch only skips the slot update. The
                    // job stays created and the method still returns true.
                    E87SlotMap(processJob, carrierId, slotArray, equipmentCommand);
                }
            }

            return ret;
        }



        /// <summary>
        /// 检查Process Job
        /// </summary>
        /// <param name="processJob"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public bool CheckProcessJobValid(E40ProcessJob processJob, out string reason)
        {
            reason = string.Empty;
            // Only a material type parsed from 13 passes this check. The rules then require
            // exactly one carrier slot entry, so a job naming two carriers is refused.
            if (processJob.MtlType == MtlType.Undefined)
            {
                reason = string.Format("MtlType {0}, not allowed", processJob.MtlType);
                return false;
            }

            if (processJob.CarrierSlots == null || processJob.CarrierSlots.Count == 0)
            {
                reason = "ProcessJob without carrier not allowed";
                return false;
            }

            if (processJob.CarrierSlots.Count > 1)
            {
                reason = "ProcessJob with more than one carrier not allowed";
                return false;
            }

            return true;
        }

        #endregion

        #region 私有函数

        private void E87SlotMap(E40ProcessJob processJob, string carrierId, System.Collections.Generic.List<int> slotArray, IEquipmentCommand command)
        {
            E87Carrier carrier = E87CarrierManager.Instance.GetCarrier(carrierId);
            // Runs only when the carrier is known and both its slot map and its ID are verified.
            // Otherwise the job keeps the slots the host sent, with no E87 check.
            if (carrier != null && carrier.SlotMapStatus == SecsGem.Core.Application.E87.EnumData.SlotMapStatus.VerificationOk && carrier.CarrierIdStatus == Core.Application.E87.EnumData.CarrierIdStatus.IdVerificationOk)
            {
                int port = E87AssociateManager.Instance.CarrierHasBeenAssociatedLoadPort(carrier.ObjectId);
                E87LoadPort loadPort = E87LoadPortManager.Instance.GetLoadPort(port);
                if (loadPort == null)
                    return;

                if (loadPort.SlotMapDic == null)
                    return;

                // The requested slots must agree with the load port's slot map as judged by
                // SlotMapUtil.CheckSlot. On a mismatch the error is logged and the equipment is
                // not told of the slots.
                if (!SlotMapUtil.CheckSlot(slotArray, loadPort.SlotMapDic))
                {
                    HsmsLogMamager.Instance.Error("ProcessJob:" + processJob.ObjId + ",carrier slot is different from E87 slotmap." );
                    return;
                }

                // The equipment receives the job's slots together with the load port name.
                command.UpdateProcessJobCarrierSlot(processJob.ObjId, loadPort.Name, slotArray);
            }
        }



        #endregion
    }
}
