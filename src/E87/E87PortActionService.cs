/*
 * Turns an S3F25 port action name and load port id into a call on E87CarrierService and maps the
 * result to a CAACK code. Names are matched without regard to case, an unknown name is answered as
 * an invalid command before any call, and any failed call is answered with one code while reason
 * carries the detail.
 */
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.Model;
using SecsGem.Core.SecsEnumData;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87
{
    public class E87PortActionService
    {
        private E87CarrierService carrierService = Singleton<E87CarrierService>.Instance;

        public SecsCAACK ActionService(string action, int lpId, List<ItemParameter> parameters, out string reason)
        {
            reason = Core.Utility.StringUtil.None;
            bool isValid = IsValidPortAction(action);
            if (!isValid)
            {
                // Reason stays at its initial value for an unknown action name.
                return SecsCAACK.CommandIsInvalid;
            }
            bool result = false;
            switch (action.ToLower())
            {
                case "changeservicestatus":
                    result = carrierService.ChangeServiceStatus(lpId, parameters, out reason);
                    break;
                case "reserveatport":
                    result = carrierService.ReserveAtPort(lpId, out reason);
                    break;
                case "cancelreserveatport":
                    result = carrierService.CancelReserveAtPort(lpId, out reason);
                    break;
            }

            // Every failure reported by the carrier service maps to this single code; the reason
            // text is the only thing that tells the failures apart.
            if (!result)
            {
                return SecsCAACK.CouldNotPerformDueToOtherCondition;
            }

            return SecsCAACK.CommandHasBeenPerformed;
        }

        private bool IsValidPortAction(string action)
        {
            switch (action.ToLower())
            {
                case "reserveatport":
                case "changeservicestatus":
                case "cancelreserveatport":
                    {
                        return true;
                    }
            }
            return false;
        }
    }
}
