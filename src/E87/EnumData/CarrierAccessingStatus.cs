/*
 * Carrier accessing statuses with Description display text. Values 0 to 3 equal those of
 * E87CarrierAccessStatus, which only adds NoState at 99, so an integer cast maps to the same-named
 * member.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    /// <summary>
    /// NotAccessed, InAccess, CarrierComplete, CarrierStopped
    /// </summary>
    public enum CarrierAccessingStatus
    {
        [Description("Not Accesssed")]
        NotAccessed = 0,

        [Description("In Access")]
        InAccess = 1,

        [Description("Carrier Complete")]
        CarrierComplete = 2,

        [Description("Carrier Stopped")]
        CarrierStopped = 3,
    }
}
