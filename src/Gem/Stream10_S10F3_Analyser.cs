/*
 * Handles terminal display messages. S10F3 carries one text and S10F5 carries a list of texts.
 * Each text is raised as an event and shown on the terminal when a command handler is set. The
 * request is answered with an accepted acknowledgement even when there is no handler. Other stream
 * and function pairs return false and get no reply here.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.ItemModel;
using SecsGem.Core.SecsEnumData;
using System;

namespace SecsGem.Core.Application.Gem
{
    class Stream10_S10F3_Analyser : Analyser
    {
        private const string Handler = "TerminalMessage";

        public override bool Analyse(SecsMessage secsMessage)
        {
            // The key adds S around stream and function: for example, stream 10 and function 3
            // give S10F3S, which the first case matches.
            var function = string.Format("S{0}F{1}S", secsMessage.Header.Stream, secsMessage.Header.Function);
            switch (function)
            {
                //收到终端消息
                case "S10F3S":
                    HandlerS10F3Message(secsMessage);
                    break;

                case "S10F5S":
                    HandlerS10F5Message(secsMessage);
                    break;

                default:
                    return false;
            }

            return true;
        }

        private void HandlerS10F3Message(SecsMessage message)
        {
            ListItem messageText = message.Data as ListItem;
            // The text is the second element of the body list. The first element is not read here.
            string text = messageText.DataItems[1].GetString();
            //显示在Terminal中
            if (m_equipmentCommand != null)
            {
                EV.Notify(Singleton<GemFunction>.Instance.DataConverter.GemClientInfo, Singleton<GemFunction>.Instance.DataConverter.GemTerminalClientId, text);
                m_equipmentCommand.ShowTerminalMessage(text);
            }
            //回复消息
            SecsMessage replyMessage = SecsReplyMessageFactory.CreateS10F3ReplyMessage(message.Header, SecsACKC10.Accepted);
            m_secsGemEquipment.SendMessage(replyMessage);
        }

        private void HandlerS10F5Message(SecsMessage message)
        {
            ListItem messageText = message.Data as ListItem;
            // Here the second element is itself a list. Each of its items becomes one terminal
            // line, shown in list order, and one acknowledgement covers them all.
            ListItem lstItem = messageText.DataItems[1] as ListItem;
            for (int i = 0; i < lstItem.Count(); i++)
            {
                var text = lstItem.DataItems[i].GetString();

                //显示在Terminal中
                if (m_equipmentCommand != null)
                {
                    EV.Notify(Singleton<GemFunction>.Instance.DataConverter.GemClientInfo, Singleton<GemFunction>.Instance.DataConverter.GemTerminalClientId, text);
                    m_equipmentCommand.ShowTerminalMessage(text);
                }
            }
            //回复消息
            SecsMessage replyMessage = SecsReplyMessageFactory.CreateS10F5ReplyMessage(message.Header, SecsACKC10.Accepted);
            m_secsGemEquipment.SendMessage(replyMessage);
        }
    }
}
