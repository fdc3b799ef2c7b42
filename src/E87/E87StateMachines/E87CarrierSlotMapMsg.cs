/*
 * Slot map state machine messages, valued 0 to 9; ProceedWithCarrier is 4 here but 6 in the
 * carrier ID message enum.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87CarrierSlotMapMsg
    {
        Bind = 0,

        CarrierNotification = 1,

        ReserverAtPort = 2,

        Destroy = 3,

        ProceedWithCarrier = 4,

        CarrierRemoved = 5,

        SlotMapVerificationOk = 6,

        SlotMapVerficationFail = 7,

        CancelCarrier = 8,

        ReadIdSuccess = 9,
    }
}
