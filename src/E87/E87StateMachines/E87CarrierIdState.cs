/*
 * Carrier ID verification states; NoState is 99, outside the 0 to 3 range.
 */
namespace SecsGem.Core.Application.E87.E87StateMachines
{
    public enum E87CarrierIdState
    {
        NoState = 99,

        IdNotRead = 0,

        WaitingForHost = 1,

        IdVerificationOk = 2,

        IdVerificationFailed = 3,
    }
}
