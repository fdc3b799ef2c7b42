/*
 * Per-slot substrate statuses with Description display text. Members count up from Undefined at 0,
 * so CorrectlyOccupied is 3, DoubleSloted is 4 and CrossSloted is 5. Reordering members changes
 * these numbers.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    /// <summary>
    /// Undefined, Empty, NotEmpty, CorrectlyOccupied, DoubleSlotted, CrossSlotted
    /// </summary>
    public enum SlotSubstrateStatus
    {
        [Description("Undefined")]
        Undefined = 0,

        [Description("Empty")]
        Empty,

        [Description("Not Empty")]
        NotEmpty,

        [Description("Correctly Occupied")]
        CorrectlyOccupied,

        [Description("Double Slotted")]
        DoubleSloted,

        [Description("Cross Slotted")]
        CrossSloted,
    }
}
