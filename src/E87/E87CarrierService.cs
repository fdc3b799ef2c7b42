/*
 * Checks load port, association and carrier state and then calls into the load port, carrier and
 * association managers for the E87 carrier and port actions. Each method returns false with a
 * reason text as soon as a check fails, and only calls into the load port once all checks pass.
 * The three managers are the shared singletons, so a change made through any method is seen by
 * every other user of those managers.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.Model;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87
{
    public class E87CarrierService
    {
        private E87LoadPortManager lpManager = Singleton<E87LoadPortManager>.Instance;
        private E87CarrierManager carrierManager = Singleton<E87CarrierManager>.Instance;
        private E87AssociateManager assoManager = Singleton<E87AssociateManager>.Instance;

        /// <summary>
        /// The checks run in order: the port must exist, be in service and not be associated; the
        /// port's own Bind makes the final decision and sets reason.
        /// </summary>
        public bool Bind(E87Carrier carrier, int lpId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            if (loadPort.AssociationState == AssociationState.Associated)
            {
                reason = string.Format("LoadPort{0} is associated", lpId);
                return false;
            }
            return loadPort.Bind(carrier, out reason);
        }

        public bool CancelBind(string carrierId, int lpId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            // Cancelling a bind needs the port to be associated and no carrier present on it yet.
            if (loadPort.AssociationState != AssociationState.Associated)
            {
                reason = string.Format("{0} no associated", lpId);
                return false;
            }
            if (!string.IsNullOrEmpty(loadPort.CarrierId))
            {
                reason = string.Format("LoadPort{0} has carrier,cancel bind failed!", lpId);
                return false;
            }
            loadPort.CancelBind(carrierId);
            return true;
        }

        /// <summary>
        /// Parameter names are matched without regard to case, and when several match, the last one
        /// wins. A value that is not an integer fails at once with the value quoted in the reason;
        /// for example, "abc" gives "ServiceStatus:[abc] is invalid".
        /// </summary>
        public bool ChangeServiceStatus(int lpId, List<ItemParameter> parameters, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }

            E87ServiceStatus serviceStatus = E87ServiceStatus.None;
            for (int i = 0; i < parameters.Count; i++)
            {
                ItemParameter param = parameters[i];
                if (param.Name.ToLower() == E87LoadportPTPParameter.SERVICESTATUS.ToLower())
                {
                    bool isVaild = int.TryParse(param.Value, out int outvalue);
                    if (isVaild)
                    {
                        serviceStatus = (E87ServiceStatus)outvalue;
                    }
                    else
                    {
                        reason = "ServiceStatus:[" + param.Value + "] is invalid";
                        return false;
                    }
                }
            }

            // A parsed value equal to E87ServiceStatus.None is treated the same as a missing
            // parameter.
            if (serviceStatus == E87ServiceStatus.None)
            {
                reason = "Can not find ServiceStatus";
                return false;
            }

            return loadPort.ChangeServiceStatus(serviceStatus, out reason);
        }

        public bool ReserveAtPort(int lpId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            // A port where IsPlacement is set cannot be reserved; the same check guards
            // CancelReserveAtPort, which gives the same reason text.
            if (loadPort.IsPlacement)
            {
                reason = string.Format("PTR is placement on {0}, Reserve failed", lpId);
                return false;
            }
            loadPort.Reserved();
            return true;
        }

        public bool CancelReserveAtPort(int lpId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            if (loadPort.IsPlacement)
            {
                reason = string.Format("PTR is placement on {0}, Reserve failed", lpId);
                return false;
            }
            loadPort.ClearReserved();
            return true;
        }

        /// <summary>
        /// The incoming carrier must report IsInit. A stored carrier that is already initialised is
        /// rejected as a duplicate. A stored one that is not yet initialised stays in the map as
        /// the same object, and Clone is called on it with the incoming carrier.
        /// </summary>
        public bool CarrierNotification(E87Carrier carrier, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            if (!carrier.IsInit)
            {
                reason = "carrier command parameter shortage";
                return false;
            }
            E87Carrier tmpCarrier = carrierManager.GetCarrier(carrier.ObjectId);
            if (tmpCarrier != null && tmpCarrier.IsInit)
            {
                reason = "carrier has been registerd yet";
                return false;
            }
            if (tmpCarrier == null)
            {
                carrierManager.AddCarrier(carrier);
            }
            else
            {
                tmpCarrier.Clone(carrier);
            }
            return true;
        }

        public bool CancelCarrierNotification(string carrierId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            if (!carrierManager.IsCarrierRegistered(carrierId))
            {
                reason = "carrier:[" + carrierId + "] no exist";
                return false;
            }
            // A carrier with an associated port is destroyed there; one not yet at a port is only
            // removed from the carrier records.
            int lpId = assoManager.CarrierHasBeenAssociatedLoadPort(carrierId);
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            loadPort?.DestroyCarrier(carrierId);
            carrierManager.Remove(carrierId);
            return true;
        }

        public bool ProceedWithCarrier(E87Carrier carrier, int lpId, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }

            // A port with no associated carrier, or one associated with this same carrier id,
            // passes. For example, lpId 2 associated with "C1" rejects carrier "C2" with "LoadPort
            // 2 has associated C1,can not proceedWithCarrier C2".
            string id = Singleton<E87AssociateManager>.Instance.LoadportHasAssociatedCarrier(lpId);
            if (!string.IsNullOrEmpty(id))
            {
                if (carrier.ObjectId != id)
                {
                    reason = string.Format("LoadPort {1} has associated {2},can not proceedWithCarrier {0}", carrier.ObjectId, lpId, id);
                    return false;
                }
            }

            return loadPort.ProceedWithCarrier(carrier, out reason);
        }

        /// <summary>
        /// The port is found through the carrier's association, so a carrier with no associated
        /// port fails with a reason saying the carrier does not exist.
        /// </summary>
        public bool CancelCarrier(string carrierId, out string reason)
        {
            int lpId = Singleton<E87AssociateManager>.Instance.CarrierHasBeenAssociatedLoadPort(carrierId);
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = "carrier:[" + carrierId + "] no exist";
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            return loadPort.CancelCarrier(carrierId, out reason);
        }

        public bool CancelCarrierAtPort(int lpId, out string reason)
        {
            E87LoadPort loadPort = lpManager.GetLoadPort(lpId);
            if (loadPort == null)
            {
                reason = string.Format("LoadPort{0} no exist", lpId);
                return false;
            }
            if (loadPort.TransferState == LoadPortTransferState.OutOfService)
            {
                reason = string.Format("LoadPort{0} is out of service", lpId);
                return false;
            }
            // The port must have an associated carrier, and that carrier's id is what gets
            // cancelled.
            string carrierId = Singleton<E87AssociateManager>.Instance.LoadportHasAssociatedCarrier(lpId);
            if (string.IsNullOrEmpty(carrierId))
            {
                reason = string.Format("LoadPort{0} has no carrier cancle failed", lpId);
                return false;
            }
            return loadPort.CancelCarrier(carrierId, out reason);
        }
    }
}
