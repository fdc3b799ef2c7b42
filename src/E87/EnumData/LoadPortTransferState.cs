/*
 * Load port transfer states with Description text, valued 0 to 3. These match OUT_OF_SERVICE
 * through TRANSFER_BLOCKED in E87LPTransferState. Its values 4 and 5 have no member here.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    /// <summary>
    /// OutOfService, ReadyToLoad, ReadyToUnLoad, TransferBlocked
    /// </summary>
    public enum LoadPortTransferState
    {
        [Description("Out of Service")]
        OutOfService = 0,

        [Description("Ready to Load")]
        ReadyToLoad,

        [Description("Ready To Unload")]
        ReadyToUnLoad,

        [Description("Transfer Blocked")]
        TransferBlocked,
    }
}
