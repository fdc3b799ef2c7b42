/*
 * Carrier ID state machine messages, valued 0 to 10; Bind through Destroy have the same values as
 * in the access and slot map message enums.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87CarrierIdStateMsg
    {
        Bind = 0,

        CarrierNotification = 1,

        ReserverAtPort = 2,

        Destroy = 3,

        IdReadSuccess = 4,

        IdReadSuccessCheckFail = 5,

        ProceedWithCarrier = 6,

        VerficationOk = 7,

        CarrierIdReadFail = 8,

        CarrierRemoved = 9,

        CancelCarrier = 10,
    }
}
