/*
 * Slot map states; members without values continue from 1, so VerificationOk is 2 and
 * VerificationFailed is 3.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87CarrierSlotMapStatus
    {
        NoState = 99,

        NotRead = 0,

        WaitingForHost = 1,

        VerificationOk,

        VerificationFailed,
    }
}
