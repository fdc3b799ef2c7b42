/*
 * Answers a spooling request and always sends exactly one reply. A status byte of 1 purges the
 * spool queue and acknowledges OK. Any other value starts sending spooled messages and
 * acknowledges with whatever status that start returns.
 */
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.ItemModel;
using SecsGem.Hsms.Core.Spooling;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Utility;


namespace SecsGem.Core.Application.Gem
{
    public class SpoolingAnalyser : Analyser
    {
        /// <summary>
        /// 解析Spooling消息
        /// </summary>
        /// <param name="secsMessage"></param>
        public override bool Analyse(SecsMessage secsMessage)
        {
            // The reply header is built from the incoming header, so the answer is paired with
            // this request.
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(secsMessage.Header);

            SecsRSDA s2F23Acknowledgment = SecsRSDA.OK;
            //获取Spooling开始消息
            var item = secsMessage.Data;
            byte spoolingStatu = item.GetBytePropertyValue();


            if (spoolingStatu == 1)
            {
                // 清除队列消息
                SpoolingManager.Instance.Purge();
            }
            else
            {
                s2F23Acknowledgment = SpoolingManager.Instance.StartTransmit();
            }

            Item acknowledgeItem = new ByteItem((byte)s2F23Acknowledgment);
            var s2F24 = new SecsMessage(header, acknowledgeItem);
            m_secsGemEquipment.SendMessage(s2F24);


            // Returns true on both paths, because the reply has already been sent.
            return true;
        }
    }
}
