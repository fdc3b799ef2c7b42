/*
 * Association states, each with display text in a Description attribute; NotAssociated is 0.
 */
using System.ComponentModel;

namespace SecsGem.Core.Application.E87.EnumData
{
    public enum AssociationState
    {
        [Description("Not Associated")]
        NotAssociated = 0,

        [Description("Associated")]
        Associated,
    }
}
