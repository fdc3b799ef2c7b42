/*
 * Messages for a carrier access state machine, with explicit values 0 to 8 so each number stays
 * fixed.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87CarrierAccessMsg
    {
        Bind = 0,

        CarrierNotification = 1,

        ReserverAtPort = 2,

        Destroy = 3,

        LoadStart = 4,

        UnLoadComplete = 5,

        CarrierRemoved = 6,

        CancelCarrier = 7,

        IdReadSuccess = 8,
    }
}
