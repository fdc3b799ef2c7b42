/*
 * Control job commands 1 to 8, matching E94ControlJobCommand name for name and value for value.
 */
namespace SecsGem.Core.Application.E94.EnumData
{
    public enum E94ControlJobEnumCommand
    {
        CJStart = 1,
        CJPause = 2,
        CJResume = 3,
        CJCancel = 4,
        CJDeselect = 5,
        CJStop = 6,
        CJAbort = 7,
        CJHOQ = 8,
    }
}
