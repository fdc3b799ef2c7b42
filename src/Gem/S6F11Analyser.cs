using Aitex.Core.Util;
using SecsGem.Core.Utility;

namespace SecsGem.Core.Application.Gem
{
    /// <summary>
    /// Acknowledges an event report (S6F11) with S6F12 &lt;B ACKC6 0&gt;.
    /// </summary>
    public class S6F11Analyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(secsMessage.Header);
            m_secsGemEquipment.SendMessage(new SecsMessage(header, new ItemModel.Item(DataFormat.SecsBinary, (byte)0)));
            return true;
        }
    }
}
