/*
 * Control job commands 1 to 8. No member has value 0, so default(E94ControlJobCommand) names no
 * command.
 */
namespace SecsGem.Core.Application.E94.Model
{
    public enum E94ControlJobCommand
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
