/*
 * Slot map statuses with Description text; values 0 to 3 equal those of E87CarrierSlotMapStatus,
 * so an integer cast maps to the same-named member.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    public enum SlotMapStatus
    {
        [Description("Slot Map Not Read")]
        NotRead = 0,

        [Description("Waiting For Host")]
        WaitingForHost = 1,

        [Description("Slot map Verification Ok")]
        VerificationOk,

        [Description("Slot map Verification Failed")]
        VerificationFailed,
    }
}
