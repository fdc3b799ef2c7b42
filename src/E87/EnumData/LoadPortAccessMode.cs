/*
 * Load port access modes with display text; Manual is 0 and Auto is 1.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    public enum LoadPortAccessMode
    {
        [Description("Manual")]
        Manual = 0,

        [Description("Auto")]
        Auto,
    }
}
