/*
 * Process order modes: LIST is 0, ARRIVAL is 1 and OPTIMIZE is 2.
 */
namespace SecsGem.Core.Application.E94.Model
{
    public enum E94ProcessOrderMgmt
    {
        LIST = 0,
        ARRIVAL,
        OPTIMIZE,
    }
}
