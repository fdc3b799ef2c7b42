using Aitex.Core.Util;
using SecsGem.Core.ItemModel;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Utility;
using System.Collections.Generic;

namespace SecsGem.Core.Application
{
    /// <summary>
    /// Builds the replies of the GEM, process program, terminal, remote command and control job
    /// analysers, laid out per SEMI E5. Each reply reuses the request header through the reply
    /// header builder, so it pairs with the host's request.
    /// </summary>
    public class SecsReplyMessageFactory
    {
        /// <summary>
        /// S7F4: &lt;B ACKC7&gt;
        /// </summary>
        public static SecsMessage CreateS7F3ReplyMessage(SecsMessageHeader sender, SecsACKC7 ack)
        {
            return CreateReply(sender, new Item(DataFormat.SecsBinary, (byte)ack));
        }

        /// <summary>
        /// S7F6: L,2 &lt;A PPID&gt; &lt;A PPBODY&gt;
        /// </summary>
        public static SecsMessage CreateS7F5ReplyMessage(string moduleName, SecsMessageHeader sender, string ppid, string body)
        {
            return CreateReply(sender, new ListItem(Ascii(moduleName, ppid), Ascii(moduleName, body)));
        }

        /// <summary>
        /// S7F18: &lt;B ACKC7&gt;
        /// </summary>
        public static SecsMessage CreateS7F17ReplyMessage(SecsMessageHeader sender, SecsACKC7 ack)
        {
            return CreateReply(sender, new Item(DataFormat.SecsBinary, (byte)ack));
        }

        /// <summary>
        /// S7F20: L,n &lt;A PPID&gt;; no list gives an empty one.
        /// </summary>
        public static SecsMessage CreateS7F19ReplyMessage(string moduleName, SecsMessageHeader sender, string[] ppids)
        {
            var list = new ListItem();
            foreach (var ppid in ppids ?? new string[0])
            {
                list.AddItem(Ascii(moduleName, ppid));
            }
            return CreateReply(sender, list);
        }

        /// <summary>
        /// S7F26: L,4 &lt;A PPID&gt; &lt;A MDLN&gt; &lt;A SOFTREV&gt; &lt;L,c &lt;L,2 &lt;U2 CCODE&gt; &lt;L,1 &lt;A PPARM&gt;&gt;&gt;&gt;,
        /// one process step per parameter, numbered from 1.
        /// </summary>
        public static SecsMessage CreateS7F25ReplyMessage(string moduleName, SecsMessageHeader sender, string ppid, List<string> parameters)
        {
            var info = SecsGemDataUtil.GetSystemInfo(moduleName);
            var steps = new ListItem();
            for (int i = 0; i < parameters.Count; i++)
            {
                steps.AddItem(new ListItem(new UShortItem((ushort)(i + 1)), new ListItem(Ascii(moduleName, parameters[i]))));
            }
            return CreateReply(sender, new ListItem(Ascii(moduleName, ppid), Ascii(moduleName, info.ModelName),
                Ascii(moduleName, info.SoftwareRevision), steps));
        }

        /// <summary>
        /// S10F4: &lt;B ACKC10&gt;
        /// </summary>
        public static SecsMessage CreateS10F3ReplyMessage(SecsMessageHeader sender, SecsACKC10 ack)
        {
            return CreateReply(sender, new Item(DataFormat.SecsBinary, (byte)ack));
        }

        /// <summary>
        /// S10F6: &lt;B ACKC10&gt;
        /// </summary>
        public static SecsMessage CreateS10F5ReplyMessage(SecsMessageHeader sender, SecsACKC10 ack)
        {
            return CreateReply(sender, new Item(DataFormat.SecsBinary, (byte)ack));
        }

        /// <summary>
        /// S2F42: L,2 &lt;B HCACK 0&gt; &lt;L,0&gt;
        /// </summary>
        public static SecsMessage CreateS2F41AcknoledgeReply(SecsMessageHeader sender)
        {
            return CreateReply(sender, new ListItem(new Item(DataFormat.SecsBinary, (byte)0), new ListItem()));
        }

        /// <summary>
        /// S2F50: L,2 &lt;B HCACK 0&gt; &lt;L,0&gt;
        /// </summary>
        public static SecsMessage CreateS2F49AcknowledgeReply(SecsMessageHeader sender)
        {
            return CreateS2F41AcknoledgeReply(sender);
        }

        /// <summary>
        /// S2F42: L,2 &lt;B HCACK 2&gt; &lt;L,1 &lt;L,2 &lt;A CPNAME&gt; &lt;B CPACK 2&gt;&gt;&gt;, the command's reason
        /// in the CPNAME (HCACK 2: cannot perform now; CPACK 2: illegal value).
        /// </summary>
        public static SecsMessage CreateS2F41ErrorReply(string moduleName, SecsMessageHeader sender, string errorText)
        {
            var parameter = new ListItem(Ascii(moduleName, errorText), new Item(DataFormat.SecsBinary, (byte)2));
            return CreateReply(sender, new ListItem(new Item(DataFormat.SecsBinary, (byte)2), new ListItem(parameter)));
        }

        /// <summary>
        /// S2F50: the same body as the S2F42 error reply.
        /// </summary>
        public static SecsMessage CreateS2F49ErrorReply(string moduleName, SecsMessageHeader sender, string errorText)
        {
            return CreateS2F41ErrorReply(moduleName, sender, errorText);
        }

        /// <summary>
        /// S14F10: L,3 &lt;OBJSPEC&gt; &lt;L,n attributes&gt; &lt;L,2 &lt;U1 OBJACK&gt; &lt;L,p &lt;L,2 &lt;U4 ERRCODE&gt;
        /// &lt;A ERRTEXT&gt;&gt;&gt;&gt;, the object spec and attributes echoed from the S14F9 body (empty
        /// where a short body lacks them).
        /// </summary>
        public static SecsMessage CreateS14F9ReplyMessage(string moduleName, SecsMessageHeader sender, Item data, SecsOBJACK ack, string errorMessage)
        {
            var errors = new ListItem();
            if (ack != SecsOBJACK.Accepted)
            {
                errors.AddItem(new ListItem(new UIntItem((uint)ERRORCODET.REJECTED_ACKNOWLEDGE), Ascii(moduleName, errorMessage)));
            }
            var status = new ListItem(new ByteItem((byte)ack), errors);
            var items = data.DataItems;
            return CreateReply(sender, new ListItem(items.Count > 0 ? items[0] : Ascii(moduleName, ""), items.Count > 2 ? items[2] : new ListItem(), status));
        }

        /// <summary>
        /// S16F28: the S16 acknowledge with the refusal reason.
        /// </summary>
        public static SecsMessage CreateS16F27ReplyMessage(string moduleName, SecsMessageHeader sender, bool result, string errorMessage)
        {
            return CreateReply(sender, SecsMessageFactory.CreateS16Acknowledge(moduleName, result, errorMessage));
        }

        private static SecsMessage CreateReply(SecsMessageHeader sender, Item data)
        {
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(sender);
            return new SecsMessage(header, data);
        }

        private static Item Ascii(string moduleName, string text)
        {
            return new StringItem(DataFormat.ASCII, text, SecsGemDataUtil.GetEncoding(moduleName));
        }
    }
}
