namespace SecsGem.Core.Application.E40.SecsMessageBuilder
{
    /// <summary>
    /// S16 message names, as the analyser builds them from the header.
    /// </summary>
    public class MessageID
    {
        public const string S16F5 = "S16F5";
        public const string S16F11 = "S16F11";
        public const string S16F15 = "S16F15";
        public const string S16F17 = "S16F17";
        public const string S16F19 = "S16F19";
        public const string S16F21 = "S16F21";
    }
}
