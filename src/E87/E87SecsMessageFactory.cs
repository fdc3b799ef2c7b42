/*
 * Builds SECS-II reply messages for E87 carrier requests: replies to S3F17, S3F25, S3F27, S3F29
 * and S3F31, and the S14F2 attribute reply. Every reply takes its header from BuilderReplyHeader
 * applied to the request header. The body is a tree of list, byte, int and string items. The
 * S3F17, S3F25 and S3F31 replies share one CAACK-plus-error-list body, which S3F29 also embeds
 * after the carrier id. Strings use the encoding that SecsGemDataUtil gives for the module name.
 */
using Aitex.Core.Util;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Utility;
using SecsGem.Hsms.Core;
using SecsGem.Core.ItemModel;
using System.Collections.Generic;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.Model;

namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// 创建Secs E87消息的工厂
    /// </summary>
    public class E87SecsMessageFactory
    {
        /// <summary>
        /// 创建s3f17的回复消息
        /// </summary>
        /// <param name="moduleName">发送消息的模块名称</param>
        /// <param name="sender">发送消息的请求头部</param>
        /// <param name="CAACK">回复的状态</param>
        /// <param name="reason">说明字段</param>
        /// <returns></returns>
        public static SecsMessage CreateS3F17ReplyMessage(string moduleName, SecsMessageHeader sender, SecsCAACK CAACK,string reason)
        {
            // Same body as the S3F25 and S3F31 replies: a CAACK byte, then an error list that
            // holds one entry when CAACK is not AllAcknowledged.
            return CreateReplyMessageWithCaackAndReason(moduleName,sender, CAACK, reason);
        }
        /// <summary>
        /// 创建S3F25的回复消息
        /// </summary>
        /// <param name="moduleName">发送消息的模块名称</param>
        /// <param name="sender"> 发送需要回复消息的请求头部</param>
        /// <param name="CAACK">回复的状态</param>
        /// <param name="reason">说明的内容</param>
        /// <returns></returns>
        public static SecsMessage CreateS3F25ReplyMessage(string moduleName, SecsMessageHeader sender, SecsCAACK CAACK, string reason)
        {
            return CreateReplyMessageWithCaackAndReason(moduleName,sender, CAACK, reason);
        }

        /// <summary>
        /// 创建S3F29的回复消息,回复的consisten  Lable必须和传输来的消息一样
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        /// <param name="sender">发送的s3f29的消息头</param>
        /// <param name="CAAK">CAACK的值</param>
        /// <param name="carrierId">发送的Carrier的id</param>
        /// <param name="reason">特殊说明</param>
        /// <returns></returns>
        public static SecsMessage CreateS3F29ReplyMessage(string moduleName, SecsMessageHeader sender,
            SecsCAACK CAAK, string carrierId,string reason)
        {
            // Body is L,2: the carrier id string first, then the shared L,2 of CAACK and error
            // list.
            var header = SecsMessageHeaderBuilder.Instance.BuilderReplyHeader(sender);
            Item topItem = new ListItem();
            Item firstItem = new StringItem(DataFormat.CH,carrierId,SecsGemDataUtil.GetEncoding(moduleName));
            topItem.AddItem(firstItem);
            var secondItem = CreateReplyMessageWithCaackAndReasonItem(moduleName,CAAK, reason);
            topItem.AddItem(secondItem);

            return new SecsMessage(header, topItem, false);
        }

        /// <summary>
        /// 创建s3f31的回复消息
        /// </summary>
        /// <param name="moduleName">发送消息的模块名称</param>
        /// <param name="sender">发送消息的请求头部</param>
        /// <param name="CAACK">回复的状态</param>
        /// <param name="reason">表明错误的原因</param>
        /// <returns></returns>
        public static SecsMessage CreateS3F31ReplyMessage(string moduleName, SecsMessageHeader sender, SecsCAACK CAACK, string reason)
        {
            return CreateReplyMessageWithCaackAndReason(moduleName,sender, CAACK, reason);
        }

        /// <summary>
        /// CAACK和REASON 消息回复消息生成函数
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        /// <param name="sender">消息头部</param>
        /// <param name="CAACK">回复的CAACK</param>
        /// <param name="reason">特殊说明</param>
        /// <returns></returns>
        private static SecsMessage CreateReplyMessageWithCaackAndReason(string moduleName, SecsMessageHeader sender,SecsCAACK CAACK,string reason)
        {
            // Header and shared body are joined into one reply message.
            var header = SecsMessageHeaderBuilder.Instance.BuilderReplyHeader(sender);
            var item = CreateReplyMessageWithCaackAndReasonItem(moduleName,CAACK, reason);
            return new SecsMessage(header, item, false);
        }
        //S3F27项目的回复
        public static SecsMessage CreateS3F27ReplyMessage(string moduleName, SecsMessageHeader sender,List<int> errLpIds,List<int> errCodes, List<string> errMsgs)
        {
            var header = SecsMessageHeaderBuilder.Instance.BuilderReplyHeader(sender);//回复使用源消息的 system bytes
            // CAACK stays AllAcknowledged only when no port errors were passed; a single entry
            // turns it into InvalidData.
            SecsCAACK caack = SecsCAACK.AllAcknowledged;
            if (errLpIds.Count != 0)//有错误
            {
                caack = SecsCAACK.InvalidData;
            }
            Item ListItem = new ListItem();

            //添加处理
            Item ckakItem = new ByteItem((byte)caack);
            ListItem.AddItem(ckakItem);

            Item errListItem = new ListItem();
            // Each error is one L,3 list of port id, code and message.
            for(int idx=0;idx<errLpIds.Count;idx++)
            {
                Item errItem = new ListItem();
                // The three lists are read at the same index, so errCodes and errMsgs need at
                // least as many entries as errLpIds.
                Item loadportIdItem = new IntItem(errLpIds[idx]);
                errItem.AddItem(loadportIdItem);
                Item errCodeItem = new IntItem(errCodes[idx]);
                errItem.AddItem(errCodeItem);
                Item errMsgItem = new StringItem( DataFormat.CH, errMsgs[idx] ,SecsGemDataUtil.GetEncoding(moduleName));
                errItem.AddItem(errMsgItem);
                errListItem.AddItem(errItem);
            }

            // Result is L,2: the CAACK byte, then the error list, which is empty on success.
            ListItem.AddItem(errListItem);
            return new SecsMessage(header, ListItem, false);
        }
        /// <summary>
        /// 创建S14F2的回复消息: L,2 &lt;L,n &lt;L,2 &lt;A OBJID&gt; &lt;L,a &lt;L,2 &lt;A ATTRID&gt; ATTRDATA&gt;&gt;&gt;&gt;
        /// &lt;L,2 &lt;U1 OBJACK&gt; &lt;L,p &lt;L,2 &lt;U4 ERRCODE&gt; &lt;A ERRTEXT&gt;&gt;&gt;&gt;
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        /// <param name="sender">发送的s14f1的消息头</param>
        /// <param name="objIds">请求的Carrier id</param>
        /// <param name="carriers">与objIds对应的Carrier, 不存在时为null</param>
        /// <param name="attrIds">请求的属性, 为空时回复全部属性</param>
        /// <returns></returns>
        public static SecsMessage CreateS14F2ReplyMessage(string moduleName, SecsMessageHeader sender,
            List<string> objIds, List<E87Carrier> carriers, List<string> attrIds)
        {
            var header = SecsMessageHeaderBuilder.Instance.BuilderReplyHeader(sender);
            var encoding = SecsGemDataUtil.GetEncoding(moduleName);
            // An empty request is expanded to the full set of ten carrier attributes, in this
            // order.
            if (attrIds.Count == 0)
            {
                attrIds = new List<string> { E87CarrierAttibue.CARRIERID, E87CarrierAttibue.CAPACITY, E87CarrierAttibue.CARRIERIDSTATUS,
                    E87CarrierAttibue.CARRIERACCESSINGSTATUS, E87CarrierAttibue.LOCATIONID, E87CarrierAttibue.SLOTMAPSTATUS,
                    E87CarrierAttibue.SUBSTRATECOUNT, E87CarrierAttibue.USAGE, E87CarrierAttibue.SLOTMAP, E87CarrierAttibue.CARRIERCONTENTMAP };
            }

            Item objListItem = new ListItem();
            Item errListItem = new ListItem();
            // An unknown carrier (ERRCODE 3) or attribute (ERRCODE 4) adds one error; the object
            // stays in the list with the attributes that were found.
            for (int idx = 0; idx < objIds.Count; idx++)
            {
                Item attrListItem = new ListItem();
                objListItem.AddItem(new ListItem(new StringItem(DataFormat.ASCII, objIds[idx], encoding), attrListItem));
                // carriers is read at the same index as objIds, so it must hold one entry,
                // possibly null, for each requested id.
                if (carriers[idx] == null)
                {
                    errListItem.AddItem(new ListItem(new UIntItem(3), new StringItem(DataFormat.ASCII, objIds[idx] + " no exist", encoding)));
                    continue;
                }
                foreach (string attrId in attrIds)
                {
                    // Ids are lowercased before matching, so only E87CarrierAttibue constants
                    // written in lowercase can match. The reply echoes the id as the host sent it.
                    Item attrData = CreateCarrierAttributeItem(carriers[idx], attrId.ToLower(), encoding);
                    if (attrData == null)
                    {
                        errListItem.AddItem(new ListItem(new UIntItem(4), new StringItem(DataFormat.ASCII, attrId + " no exist", encoding)));
                        continue;
                    }
                    attrListItem.AddItem(new ListItem(new StringItem(DataFormat.ASCII, attrId, encoding), attrData));
                }
            }

            // OBJACK is Accepted only when no error was added. Example: two ids with one unknown
            // gives NotAccepted and one ERRCODE 3 entry, and the known carrier's attributes are
            // still returned.
            SecsOBJACK objack = errListItem.Count() == 0 ? SecsOBJACK.Accepted : SecsOBJACK.NotAccepted;
            // Body is L,2: the object list, then the L,2 of OBJACK and error list.
            Item statusItem = new ListItem(new ByteItem((byte)objack), errListItem);
            return new SecsMessage(header, new ListItem(objListItem, statusItem), false);
        }

        /// <summary>
        /// 属性值: 文本为A, 数量和状态为U1, slot map为U1列表, content map为 L,2 &lt;A LOTID&gt; &lt;A SUBSTID&gt; 列表;
        /// 未知属性返回null
        /// </summary>
        private static Item CreateCarrierAttributeItem(E87Carrier carrier, string attrId, System.Text.Encoding encoding)
        {
            // Counts and statuses are cast to a single byte, so only their low byte is sent.
            switch (attrId)
            {
                case E87CarrierAttibue.CARRIERID:
                    return new StringItem(DataFormat.ASCII, carrier.ObjectId, encoding);
                case E87CarrierAttibue.CAPACITY:
                    return new ByteItem((byte)carrier.Capacity);
                case E87CarrierAttibue.CARRIERIDSTATUS:
                    return new ByteItem((byte)carrier.CarrierIdStatus);
                case E87CarrierAttibue.CARRIERACCESSINGSTATUS:
                    return new ByteItem((byte)carrier.CarrierAccessingStatus);
                case E87CarrierAttibue.LOCATIONID:
                    return new StringItem(DataFormat.ASCII, carrier.LocationId, encoding);
                case E87CarrierAttibue.SLOTMAPSTATUS:
                    return new ByteItem((byte)carrier.SlotMapStatus);
                case E87CarrierAttibue.SUBSTRATECOUNT:
                    return new ByteItem((byte)carrier.SubstrateCount);
                case E87CarrierAttibue.USAGE:
                    return new StringItem(DataFormat.ASCII, carrier.Usage, encoding);
                case E87CarrierAttibue.SLOTMAP:
                    Item slotMapItem = new ListItem();
                    // A null SlotMap gives an empty list rather than an error; ContentMap below is
                    // handled the same way.
                    carrier.SlotMap?.ForEach(slot => slotMapItem.AddItem(new ByteItem((byte)slot)));
                    return slotMapItem;
                case E87CarrierAttibue.CARRIERCONTENTMAP:
                    Item contentMapItem = new ListItem();
                    carrier.ContentMap?.ForEach(map => contentMapItem.AddItem(new ListItem(
                        new StringItem(DataFormat.ASCII, map.LotId, encoding), new StringItem(DataFormat.ASCII, map.SubstrateId, encoding))));
                    return contentMapItem;
            }
            // null is the signal CreateS14F2ReplyMessage turns into an ERRCODE 4 entry.
            return null;
        }

        /// <summary>
        /// CAACK和REASON 消息回复消息生成函数
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        /// <param name="CAACK">回复的CAACK</param>
        /// <param name="reason">特殊说明</param>
        /// <returns></returns>
        private static Item CreateReplyMessageWithCaackAndReasonItem(string moduleName,SecsCAACK CAACK, string reason)
        {
            // Body is L,2: the CAACK byte, then the list appended by AddList, which stays empty
            // for AllAcknowledged.
            Item root = new ListItem();
            Item CAACKItem = new ByteItem((byte)CAACK);
            root.AddItem(CAACKItem);
            root.AddList();
            if (CAACK != SecsCAACK.AllAcknowledged)
            {
                var innerList = new ListItem();
                // Every rejection carries the same REJECTED_ACKNOWLEDGE code; only the reason text
                // differs between replies.
                var errMsgItem = new IntItem((int)ERRORCODET.REJECTED_ACKNOWLEDGE);
                innerList.AddItem(errMsgItem);
                var reasonItem = new StringItem(DataFormat.CH, reason, SecsGemDataUtil.GetEncoding(moduleName));
                innerList.AddItem(reasonItem);
                // The pair goes into the error list added by AddList, after the CAACK byte.
                root[1].AddItem(innerList);
            }

            return root;

        }

    }

}
