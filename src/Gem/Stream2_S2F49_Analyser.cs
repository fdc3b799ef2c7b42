/*
 * Runs a remote command and replies to it. The parsed parameters go to the command handler in
 * order. The reply type follows the incoming function: function 41 gets S2F41 replies, and any
 * other function gets S2F49 replies. Success gives an acknowledgement, and failure gives an error
 * reply carrying the handler's text. With no handler, the reply is a fixed not-supported error.
 */
using Aitex.Core.RT.Log;
using SecsGem.Core.Model;
using SecsGem.Core.Utility;
using System.Collections.Generic;

namespace SecsGem.Core.Application.Gem
{
    class Stream2_S2F49_Analyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            var remoteMessage = RemoteControlUtil.AnalyseRemoteCommand(secsMessage);

            HandlerS2F49Message(secsMessage, remoteMessage);
            // Returns true on every path, because a reply is always sent.
            return true;
        }

        private void HandlerS2F49Message(SecsMessage message, RemoteCommand remoteMessage)
        {
            byte function = message.Header.Function;

            SecsMessage replyMessage = null;
            if (m_equipmentCommand != null)
            {
                List<object> objs = new List<object>();
                for (int i = 0; i < remoteMessage.Parameters.Count; i++)
                {
                    ItemParameter parameter = remoteMessage.Parameters[i];
                    // An array parameter passes its whole value collection as one object, so each
                    // parameter still fills exactly one slot of the argument array.
                    if (parameter.IsArray)
                    {
                        objs.Add(parameter.Values);
                    }
                    else
                    {
                        objs.Add(parameter.Value);
                    }
                }
                // The out argument replaces this text, so an error reply carries whatever text the
                // handler returns.
                string errorText = "Execute command fail.";
                bool result = m_equipmentCommand.ExcuteCommand(remoteMessage.CommandName, objs.ToArray(), out errorText);
                if (result)
                {
                    if (function == 41)
                    {
                        replyMessage = SecsReplyMessageFactory.CreateS2F41AcknoledgeReply(message.Header);
                    }
                    else
                    {
                        replyMessage = SecsReplyMessageFactory.CreateS2F49AcknowledgeReply(message.Header);
                    }
                }
                else
                {
                    if (function == 41)
                    {
                        replyMessage = SecsReplyMessageFactory.CreateS2F41ErrorReply(ModuleName, message.Header, errorText);
                    }
                    else
                    {
                        replyMessage = SecsReplyMessageFactory.CreateS2F49ErrorReply(ModuleName, message.Header, errorText);
                    }
                }
            }
            else
            {
                if (function == 41)
                {
                    replyMessage = SecsReplyMessageFactory.CreateS2F41ErrorReply(ModuleName, message.Header, "Not support this command.");
                }
                else
                {
                    replyMessage = SecsReplyMessageFactory.CreateS2F49ErrorReply(ModuleName, message.Header, "Not support this command.");
                }
            }

            //Send reply message
            m_secsGemEquipment.SendMessage(replyMessage);
        }
    }
}
