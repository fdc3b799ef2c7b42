namespace SecsGem.Core.Application.E87.EnumData
{
    /// <summary>
    /// NoState, InProcess, ProcessComplete
    /// </summary>
    public enum E87ProcessState
    {
        /// <summary>
        /// ProcessComplete takes code 2 implicitly from the previous member.
        /// </summary>
        NoState = 0,
        InProcess = 1,
        ProcessComplete
    }
}
