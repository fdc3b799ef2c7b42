/*
 * Load port reservation states with display text; NotReserved is 0 and Reserved is 1.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    public enum LoadPortReservationState
    {
        [Description("Not Reserved")]
        NotReserved = 0,

        [Description("Reserved")]
        Reserved,
    }
}
