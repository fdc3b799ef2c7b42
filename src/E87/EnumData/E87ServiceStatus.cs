namespace SecsGem.Core.Application.E87.EnumData
{
    /// <summary>
    /// OutOfService, InService, None
    /// </summary>
    public enum E87ServiceStatus
    {
        /// <summary>
        /// None sits at 99, apart from the service codes, so new states can take 2 onward.
        /// </summary>
        OutOfService = 0,
        InService,
        None = 99,
    }
}
