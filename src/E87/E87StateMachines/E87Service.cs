namespace SecsGem.Core.Application.E87.E87StateMachines
{
    /// <summary>
    /// Event names, event data keys and reasons of the E87 load port state machines.
    /// </summary>
    public class E87Service
    {
        public const string OK = "OK";

        /// <summary>
        /// Format arguments: machine name, current state, refused message.
        /// </summary>
        public const string SM_TRANS_StateNotAllowMsg = "{0} state:{1} is not allow {2}";

        public const string PORT_ID = "PortID";
        public const string CARRIER_ID = "CarrierID";
        public const string CARRIER_NAME = "CarrierName";
        public const string CARRIER_ID_STATUS = "CarrierIDStatus";
        public const string CARRIER_SLOTMAP_STATUS = "SlotMapStatus";
        public const string CARRIER_REASON_INFO = "ReasonInfo";
        public const string CARRIER_DETAIL_INFO = "DetailInfo";
        public const string LP_TRANSFER_STATUS = "PortTransferState";
        public const string LP_CARRIER_ID = "PortCarrierID";

        public const string SLM_VerificationOk = "SlotMapVerificationOk";
        public const string SLM_CarrierCancel = "SlotMapCarrierCancel";
        public const string SLM_WaitingForHost = "SlotMapWaitingForHost";
        public const string LPT_NotifyState = "LoadPortTransferStateChanged";
        public const string LPT_PortDataChange = "LoadPortDataChanged";
    }
}
