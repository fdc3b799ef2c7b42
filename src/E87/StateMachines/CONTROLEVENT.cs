namespace SecsGem.Core.Application.E87.StateMachines
{
    /// <summary>
    /// Data keys of the E94 control job events.
    /// </summary>
    public class CONTROLEVENT
    {
        public const string CONTROLJOBID = "CtrlJobID";
        public const string CONTROLJOBSTATEAFTER = "CtrlJobStateAfter";
    }
}
