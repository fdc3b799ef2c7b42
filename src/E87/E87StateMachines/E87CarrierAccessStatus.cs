namespace SecsGem.Core.Application.E87.E87StateMachines
{
    /// <summary>
    /// NoState, NotAccessed, InAccess, CarrierComplete, CarrierStopped
    /// </summary>
    public enum E87CarrierAccessStatus
    {
        /// <summary>
        /// NoState is 99 so codes 0 to 3 stay aligned with CarrierAccessingStatus.
        /// </summary>
        NoState = 99,

        NotAccessed = 0,

        InAccess = 1,

        CarrierComplete = 2,

        CarrierStopped = 3,
    }
}
