using Aitex.Core.Util;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;

namespace SecsGem.Core.Application.Gem
{
    /// <summary>
    /// Answers the host's are-you-there (S1F1) with S1F2 &lt;L &lt;A MDLN&gt; &lt;A SOFTREV&gt;&gt; from the
    /// GEM configuration. An S1F2 is a reply and gets none.
    /// </summary>
    public class S1F1Analyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            if (secsMessage.Header.Function != 1)
            {
                return false;
            }
            var info = SecsGemDataUtil.GetSystemInfo(ModuleName);
            var encoding = SecsGemDataUtil.GetEncoding(ModuleName);
            var data = new ListItem(new StringItem(DataFormat.ASCII, info.ModelName, encoding),
                new StringItem(DataFormat.ASCII, info.SoftwareRevision, encoding));
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(secsMessage.Header);
            m_secsGemEquipment.SendMessage(new SecsMessage(header, data));
            return true;
        }
    }
}
