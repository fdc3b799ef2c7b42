/*
 * Two recipe methods for a process job, valued 0 and 1.
 */
namespace SecsGem.Core.Application.E40.Model
{
    public enum E40ProcessRecipeMethod
    {
        RECIEP,
        RECIPE_WITH_VARIABLE_TUNING
    }
}
