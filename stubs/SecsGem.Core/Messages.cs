// Stand-in for the SECS-II messages of the SECS/GEM library (SecsGem.Core, SecsGem.Core.Utility):
// headers, messages and the header builder.
using System.Threading;
using Aitex.Core.Util;
using SecsGem.Core.EnumData;
using SecsGem.Core.ItemModel;

namespace SecsGem.Core
{
    public class SecsMessageHeader
    {
        public ushort DeviceId { get; set; }
        public byte Stream { get; set; }
        public byte Function { get; set; }

        /// <summary>
        /// The W bit.
        /// </summary>
        public bool ReplyExpected { get; set; }

        public uint SystemBytes { get; set; }
    }

    public class SecsMessage
    {
        public SecsMessage(SecsMessageHeader header, Item data)
        {
            Header = header;
            Data = data;
        }

        public SecsMessage(SecsMessageHeader header, Item data, bool replyExpected)
            : this(header, data)
        {
            header.ReplyExpected = replyExpected;
        }

        public SecsMessageHeader Header { get; set; }
        public Item Data { get; set; }

        public override string ToString()
        {
            return $"S{Header.Stream}F{Header.Function}{(Header.ReplyExpected ? " W" : "")}\n{Data}";
        }
    }
}

namespace SecsGem.Core.EnumData
{
    public enum HeaderType
    {
        Data = 0,
    }
}

namespace SecsGem.Core.Utility
{
    public class SecsMessageHeaderBuilder
    {
        private static int s_systemBytes;

        public static SecsMessageHeaderBuilder Instance
        {
            get { return Singleton<SecsMessageHeaderBuilder>.Instance; }
        }

        /// <summary>
        /// A primary header with new system bytes; a primary message expects a reply.
        /// </summary>
        public SecsMessageHeader BuilderPrimaryHeader(ushort deviceId, byte stream, byte function, HeaderType type, int pType, int sType)
        {
            return new SecsMessageHeader
            {
                DeviceId = deviceId,
                Stream = stream,
                Function = function,
                ReplyExpected = true,
                SystemBytes = (uint)Interlocked.Increment(ref s_systemBytes),
            };
        }

        /// <summary>
        /// The reply keeps the sender's device id and system bytes, with the next function.
        /// </summary>
        public SecsMessageHeader BuilderReplyHeader(SecsMessageHeader sender)
        {
            return new SecsMessageHeader
            {
                DeviceId = sender.DeviceId,
                Stream = sender.Stream,
                Function = (byte)(sender.Function + 1),
                SystemBytes = sender.SystemBytes,
            };
        }
    }
}
