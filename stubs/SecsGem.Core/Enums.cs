// Stand-in for the enumerations and constants of the SECS/GEM library (SecsGem.Core.SecsEnumData,
// SecsGem.Core.EnumData, SecsGem.Core.E40, SecsGem.Core): values follow SEMI E5, E30, E40 and E87.
namespace SecsGem.Core.SecsEnumData
{
    /// <summary>
    /// CAACK (E5): the _UI_OR_Secsmsg names are the same codes as answered to the operator.
    /// </summary>
    public enum SecsCAACK : byte
    {
        AllAcknowledged = 0,
        CommandHasBeenPerformed = 0,
        Ok_UI_OR_Secsmsg_W = 0,
        CommandIsInvalid = 1,
        CommandCannotBePerformedNow = 2,
        CannotDoThisNow_UI_OR_Secsmsg = 2,
        InvalidData = 3,
        ParameterInvalid_UI_OR_Secsmsg = 3,
        CouldNotPerformDueToOtherCondition = 5,
    }

    /// <summary>
    /// ACKC7 (E5). Ebusy is past E5's codes: the equipment refused the request.
    /// </summary>
    public enum SecsACKC7 : byte
    {
        Einitialized = 0,
        PermissionNotGranted = 1,
        Ebusy = 7,
    }

    /// <summary>
    /// ACKC10 (E5).
    /// </summary>
    public enum SecsACKC10 : byte
    {
        Accepted = 0,
    }

    /// <summary>
    /// RSDA (E5, S6F24).
    /// </summary>
    public enum SecsRSDA : byte
    {
        OK = 0,
        NoSpooledData = 2,
    }

    /// <summary>
    /// OBJACK (E5).
    /// </summary>
    public enum SecsOBJACK : byte
    {
        Accepted = 0,
        NotAccepted = 1,
    }

    public enum ERRORCODET
    {
        REJECTED_ACKNOWLEDGE = 1,
    }
}

namespace SecsGem.Core.EnumData
{
    /// <summary>
    /// GEM control states (E30).
    /// </summary>
    public enum ControlState
    {
        UNKNOWN = 0,
        EQU_OFFLINE = 1,
        ATTEMPT_ONLINE = 2,
        ONLINE_LOCAL = 4,
        ONLINE_REMOTE = 5,
    }

    /// <summary>
    /// HSMS link states as the driver reports them.
    /// </summary>
    public enum CommunicationState
    {
        DISABLED,
        NOT_CONNECTED,
        RETRY,
        Connected,
        SELECTED,
    }

    public enum ReportVariableType
    {
        Status,
        Data,
    }

    public enum CarrierOperationMode
    {
        WithCarrierOperationMode,
    }
}

namespace SecsGem.Core.E40
{
    /// <summary>
    /// MF (E40): the material a process job works on.
    /// </summary>
    public enum MtlType
    {
        Undefined = 0,
        Web = 13,
    }
}

namespace SecsGem.Core
{
    public class SECSGEMCORE_CONSTANT
    {
        public const string EQUIPMENT_NOT_AUTO_STATUS = "Equipment is not in auto mode";

        /// <summary>
        /// Slot map characters: an empty slot and a slot holding a substrate.
        /// </summary>
        public const string VERIFY_NONE = "0";
        public const string VERIFY_PLCACEMENT = "1";
    }

    public class GemDataConverter
    {
        public string GemClientInfo { get; set; } = "GemClient";
        public string GemTerminalClientId { get; set; } = "TerminalMessage";
    }

    public class GemFunction
    {
        public GemDataConverter DataConverter { get; set; } = new GemDataConverter();
    }
}
