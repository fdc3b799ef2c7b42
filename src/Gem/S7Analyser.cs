/*
 * Handles stream 7 process-program messages from a host. Analyse builds a key from the message's
 * stream and function, matches it against resource strings and calls one private handler. Each
 * handler reads the message data, calls the equipment command object to store, read, list, delete
 * or format sequences, and sends exactly one reply through the equipment. When no command object
 * is set, each handler still replies, using an empty, null or fixed-acknowledge answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MECF.Framework.RT.EquipmentLibrary.Properties;
using SecsGem.Core.ItemModel;
using SecsGem.Core.SecsEnumData;

namespace SecsGem.Core.Application.Gem
{
    public class S7Analyser : Analyser
    {
        /// <summary>
        /// Returns true once a handler has run and sent its reply; for any other stream/function
        /// key it returns false and sends nothing from here.
        /// </summary>
        public override bool Analyse(SecsMessage secsMessage)
        {
            // Stream and function are formatted with the Resources.S7F pattern, so the key only
            // matches if the resource strings use the same pattern.
            string sfu = string.Format(Resources.S7F, secsMessage.Header.Stream, secsMessage.Header.Function);
            // A message whose key equals Resources.S7F3 is handled by S7F1Analyse, and
            // Resources.S7F5 by S7F3Analyse; the remaining keys match their handler names.
            if (sfu == Resources.S7F3)
            {
                S7F1Analyse(secsMessage);
            }
            else if (sfu == Resources.S7F5)
            {
                S7F3Analyse(secsMessage);
            }
            else if (sfu == Resources.S7F17)
            {
                S7F17Analyse(secsMessage);
            }
            else if (sfu == Resources.S7F19)
            {
                S7F19Analyse(secsMessage);
            }
            else if (sfu == Resources.S7F25)
            {
                S7F25Analyse(secsMessage);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects list data whose first item is the sequence name and whose second is the body; a
        /// non-list or shorter list fails here before any reply is sent.
        /// </summary>
        private void S7F1Analyse(SecsMessage secsMessage)
        {
            ListItem Data = secsMessage.Data as ListItem;
            Item PPID = Data.DataItems[0];
            string PPIDStr = PPID.GetString();
            Item PPBody = Data.DataItems[1];
            string PPBodyData = "";
            SecsMessage ReplyPPs;

            // A binary body is read through GetString, while any other format is read as raw
            // memory and decoded as UTF-8.
            if (PPBody.Format == DataFormat.SecsBinary)
            {
                PPBodyData = PPBody.GetString();
            }
            else
            {
                byte[] tempdata = PPBody.GetMemory();
                PPBodyData = Encoding.UTF8.GetString(tempdata);
            }

            ReplyPPs = null;

            // Without a command object nothing is stored, yet the reply carries the same
            // Einitialized code as a successful update.
            if (m_equipmentCommand != null)
            {
                bool updatePassed = m_equipmentCommand.UpdateSequence(PPIDStr, PPBodyData);
                if (updatePassed)
                {
                    ReplyPPs = SecsReplyMessageFactory.CreateS7F3ReplyMessage(secsMessage.Header, SecsACKC7.Einitialized);
                }
                else
                {
                    ReplyPPs = SecsReplyMessageFactory.CreateS7F3ReplyMessage(secsMessage.Header, SecsACKC7.Ebusy);
                }
            }
            else
            {
                ReplyPPs = SecsReplyMessageFactory.CreateS7F3ReplyMessage(secsMessage.Header, SecsACKC7.Einitialized);
            }

            m_secsGemEquipment.SendMessage(ReplyPPs);
        }

        private void S7F3Analyse(SecsMessage secsMessage)
        {
            Item Data = secsMessage.Data;
            string PPIDStr = Data.GetString();
            SecsMessage ReplyS7F5message = null;
            if (m_equipmentCommand != null)
            {
                // A null or empty body from the command object is sent as an empty string, so the
                // reply looks the same as when no command object exists.
                string value = m_equipmentCommand.GetSequenceBody(PPIDStr);
                if (!string.IsNullOrEmpty(value))
                {
                    ReplyS7F5message = SecsReplyMessageFactory.CreateS7F5ReplyMessage(ModuleName, secsMessage.Header, PPIDStr, value);
                }
                else
                    ReplyS7F5message = SecsReplyMessageFactory.CreateS7F5ReplyMessage(ModuleName, secsMessage.Header, PPIDStr, String.Empty);
            }
            else
                ReplyS7F5message = SecsReplyMessageFactory.CreateS7F5ReplyMessage(ModuleName, secsMessage.Header, PPIDStr, String.Empty);

            m_secsGemEquipment.SendMessage(ReplyS7F5message);
        }

        private void S7F17Analyse(SecsMessage secsMessage)
        {
            ListItem Data = secsMessage.Data as ListItem;
            List<string> PPIDStrs = new List<string>();
            SecsMessage ReplyS7F17message;
            // An empty request list stands for every stored sequence; with no command object the
            // list simply stays empty.
            if (Data.Count() == 0)
            {
                if (m_equipmentCommand != null)
                {
                    PPIDStrs = m_equipmentCommand.GetSequenceList().ToList();
                }
            }
            else
            {
                // Duplicates are dropped, so a request for A, B, A tries to delete A and then B,
                // each once.
                for (int ix = 0; ix < Data.Count(); ix++)
                {
                    string tempstr = Data.DataItems[ix].GetString();
                    if (!PPIDStrs.Contains(tempstr))
                    {
                        PPIDStrs.Add(tempstr);
                    }
                }
            }

            ReplyS7F17message = null;
            // This check comes after the list is built, so the request is still parsed and the
            // reply is PermissionNotGranted without deleting anything.
            if (m_equipmentCommand == null)
            {
                ReplyS7F17message = SecsReplyMessageFactory.CreateS7F17ReplyMessage(secsMessage.Header, SecsACKC7.PermissionNotGranted);
                m_secsGemEquipment.SendMessage(ReplyS7F17message);
                return;
            }
            // Starting at true means an empty name list, such as when no sequences are stored,
            // yields an Einitialized reply.
            bool hasParameterChanged = true;

            for (int ii = 0; ii < PPIDStrs.Count; ii++)
            {
                // Deletion stops at the first failure: for A, B, C with B failing, C is never
                // tried and the reply is Ebusy, while A is not restored.
                hasParameterChanged = m_equipmentCommand.deleteSequence(PPIDStrs[ii]);

                if (hasParameterChanged == false)
                {
                    break;
                }
            }

            if (hasParameterChanged)
            {
                ReplyS7F17message = SecsReplyMessageFactory.CreateS7F17ReplyMessage(secsMessage.Header, SecsACKC7.Einitialized);
            }
            else
            {
                ReplyS7F17message = SecsReplyMessageFactory.CreateS7F17ReplyMessage(secsMessage.Header, SecsACKC7.Ebusy);
            }

            m_secsGemEquipment.SendMessage(ReplyS7F17message);
        }

        private void S7F19Analyse(SecsMessage secsMessage)
        {
            SecsMessage replyS7F19message = null;
            string[] sequenceList = null;

            // Without a command object the list stays null and is passed to the reply factory as
            // null.
            if (m_equipmentCommand != null)
            {
                sequenceList = m_equipmentCommand.GetSequenceList();
            }
            replyS7F19message = SecsReplyMessageFactory.CreateS7F19ReplyMessage(ModuleName, secsMessage.Header, sequenceList);
            m_secsGemEquipment.SendMessage(replyS7F19message);
        }

        private void S7F25Analyse(SecsMessage secsMessage)
        {
            Item Data = secsMessage.Data;
            string PPIDStr = Data.GetString();
            List<string> parameterNameList = new List<string>();

            // Without a command object the reply is built with an empty parameter list.
            if (m_equipmentCommand != null)
            {
                parameterNameList = m_equipmentCommand.GetFormatedSequence(PPIDStr);
            }

            SecsMessage ReplyS7F5message = SecsReplyMessageFactory.CreateS7F25ReplyMessage(ModuleName, secsMessage.Header, PPIDStr, parameterNameList);
            m_secsGemEquipment.SendMessage(ReplyS7F5message);
        }
    }
}
