/*
 * Carrier ID statuses with Description display text; values 0 to 3 equal those of
 * E87CarrierIdState, so an integer cast maps to the same-named member.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    public enum CarrierIdStatus
    {
        [Description("Id not Ready")]
        IdNotRead = 0,

        [Description("Waiting for host")]
        WaitingForHost = 1,

        [Description("Id Verification Ok")]
        IdVerificationOk = 2,

        [Description("Id Verification Failed")]
        IdVerificationFailed = 3,
    }
}
