/*
 * Load port transfer state machine messages. Members without values count up from ServiceIn at 0,
 * so TransferBlock_ReadyToLoad is 8 and FSM_Timeout is 16. Inserting a member shifts every later
 * value.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87LPTransferStateMsg
    {
        ServiceIn = 0,

        ServiceOut,

        Inservice_TransferBlock,

        Inservice_TransferReady,

        TransferReady_ReadyToLoad,

        TransferReady_ReadyToUnload,

        ReadyToLoad_TransferBlock,

        ReadyToUnload_TransferBlock,

        TransferBlock_ReadyToLoad,

        TransferBlock_ReadyToUnload,

        UnloadFoupComplete,

        CarrierRemoved,

        LPHomed,

        CancelCarrier,

        CarrierRecreate,

        Destroy,

        FSM_Timeout
    }
}
