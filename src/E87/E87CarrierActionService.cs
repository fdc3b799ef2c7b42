/*
 * Checks a carrier action name against a fixed list of seven actions and dispatches it,
 * case-insensitively, to the matching E87CarrierService method. It then turns the outcome into a
 * SECS CAACK: parameter-invalid for an unknown name, cannot-do-now when the service call fails,
 * otherwise OK.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.SecsEnumData;
using System;

namespace SecsGem.Core.Application.E87
{
    public class E87CarrierActionService
    {
        private E87CarrierService _carrierService = Singleton<E87CarrierService>.Instance;

        /// <summary>
        /// The action must be non-null because it is lower-cased before any check, and carrier must
        /// be non-null for every action except cancelcarrieratport. The reason text from the
        /// service call is passed back even when the action succeeds.
        /// </summary>
        public SecsCAACK ActionService(string action, int lpId, E87Carrier carrier, out string reason)
        {
            reason = "";
            bool checkResult = CheckCommandAllowExecute(action);
            // Optimistic default that stays only when the dispatched service call returns true.
            SecsCAACK ack = SecsCAACK.Ok_UI_OR_Secsmsg_W;
            if (!checkResult)
            {
                reason = "action: " + action + " is not in allow list";
                return SecsCAACK.ParameterInvalid_UI_OR_Secsmsg;
            }
            bool executeResult = false;
            // Every name that passes CheckCommandAllowExecute matches one case here, so
            // executeResult is always set by a service call.
            switch (action.ToLower())
            {
                case "bind":
                    executeResult = _carrierService.Bind(carrier, lpId, out reason);
                    break;

                case "cancelbind":
                    executeResult = _carrierService.CancelBind(carrier.ObjectId, lpId, out reason);
                    break;

                case "carriernotification":
                    executeResult = _carrierService.CarrierNotification(carrier, out reason);
                    break;

                case "cancelcarriernotification":
                    executeResult = _carrierService.CancelCarrierNotification(carrier.ObjectId, out reason);
                    break;

                case "proceedwithcarrier":
                    executeResult = _carrierService.ProceedWithCarrier(carrier, lpId, out reason);
                    break;

                case "cancelcarrier":
                    executeResult = _carrierService.CancelCarrier(carrier.ObjectId, out reason);
                    break;

                case "cancelcarrieratport":
                    executeResult = _carrierService.CancelCarrierAtPort(lpId, out reason);
                    break;
            }
            if (!executeResult)
            {
                ack = SecsCAACK.CannotDoThisNow_UI_OR_Secsmsg;
            }
            return ack;
        }

        /// <summary>
        /// Must list the same names as the switch in ActionService, or an allowed name would fall
        /// through with executeResult false and be reported as cannot-do-now.
        /// </summary>
        private bool CheckCommandAllowExecute(string action)
        {
            switch (action.ToLower())
            {
                case "bind":
                case "cancelbind":
                case "carriernotification":
                case "cancelcarriernotification":
                case "proceedwithcarrier":
                case "cancelcarrier":
                case "cancelcarrieratport":
                    return true;
                default:
                    return false;
            }
        }
    }
}
