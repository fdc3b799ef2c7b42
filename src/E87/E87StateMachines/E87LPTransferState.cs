/*
 * Load port transfer states from 0 to 5, plus NoState at 99 outside that range.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87LPTransferState
    {
        NoState = 99,

        OUT_OF_SERVICE = 0,

        READY_TO_LOAD = 1,

        READY_TO_UNLOAD = 2,

        TRANSFER_BLOCKED = 3,

        TRANSFER_READY = 4,

        IN_SERVICE = 5,
    }
}
