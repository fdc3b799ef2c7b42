namespace SecsGem.Core.Application.E87.E87StateMachines
{
    /// <summary>
    /// Data keys of the carrier id status event.
    /// </summary>
    public class CARRIERINFO
    {
        public const string PORTID = "PortID";
        public const string CARRIERIDSTATUS = "CarrierIDStatus";
        public const string CARRIERIDSTATUSAFTER = "CarrierIDStatusAfter";
    }
}
