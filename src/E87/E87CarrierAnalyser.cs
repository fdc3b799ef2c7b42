/*
 * Decodes each handled host message by fixed element positions, hands the decoded values to a load
 * port, carrier or action service singleton, and sends the reply built by E87SecsMessageFactory
 * through m_secsGemEquipment when that is set. Analyse picks the handler from the stream and
 * function numbers. S3F17 and S3F25 first turn their parameter lists into an E87Carrier or an
 * ItemParameter list and then call the matching action service. The tag read, tag write and access
 * change handlers work on load ports directly, and S14F1 reads carriers from E87CarrierManager.
 * The handlers keep no fields of their own; all state they touch lives in those singletons.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Model;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// Routes SECS stream 3 carrier and load port messages, and S14F1 carrier attribute requests,
    /// to their handlers; each handler sends its own reply, so Analyse returns true even for
    /// functions it does not handle.
    /// </summary>
    public class E87CarrierAnalyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            // The key is built as "S" + stream + "F" + function, so stream 3 function 17 gives
            // "S3F17"; a key with no case below sends no reply from this class.
            string id = string.Format("S{0}F{1}", secsMessage.Header.Stream, secsMessage.Header.Function);
            switch (id)
            {
                case "S3F17":
                    HandleS3F17Message(secsMessage);
                    break;
                case "S3F25":
                    HanldeS3F25Message(secsMessage);
                    break;
                case "S3F27":
                    HandleChangeAccess(secsMessage);
                    break;
                case "S3F29":
                    HanderTagRead(secsMessage);
                    break;
                case "S3F31":
                    HandleTagWrite(secsMessage);
                    break;
                case "S14F1":
                    HandleGetAttr(secsMessage);
                    break;
            }
            return true;
        }

        private void HandleS3F17Message(SecsMessage message)
        {
            // Elements 1 to 4 of the body are read by position, so a body with fewer than five
            // elements throws here before any reply is sent.
            Item messageItem = message.Data;

            Item name = messageItem.DataItems[1];
            string carrierTypeName = name.GetString();

            Item capacityItem = messageItem.DataItems[2];
            // Element 2 is read as a string and becomes the carrier's ObjectId after the parameter
            // list is parsed, so it replaces any CARRIERID value found in that list.
            string carrierType = capacityItem.GetString();

            Item snumItem = messageItem.DataItems[3];
            // A value that does not parse leaves snum at 0, and 0 is then passed to the action
            // service.
            int.TryParse(snumItem.GetValue(), out int snum);

            Item parameters = messageItem.DataItems[4];

            E87Carrier carrier = HandleS3F17Message(parameters);
            carrier.ObjectId = carrierType;

            // Element 1 is passed as the first argument, the action name, and snum as the second;
            // the reason returned here goes into the reply unchanged.
            SecsCAACK result = Singleton<E87CarrierActionService>.Instance.ActionService(carrierTypeName, (int)snum, carrier, out string reason);

            SecsMessage s = E87SecsMessageFactory.CreateS3F17ReplyMessage(ModuleName, message.Header, result, reason);
            m_secsGemEquipment?.SendMessage(s);
        }

        /// <summary>
        /// Each list entry is a pair whose element 0 names the attribute and element 1 holds its
        /// value. The name is lower-cased before matching, names with no case are skipped, and a
        /// later entry with the same name overwrites an earlier one.
        /// </summary>
        private E87Carrier HandleS3F17Message(Item paramItem)
        {
            E87Carrier result = new E87Carrier();
            for (int i = 0; i < paramItem.Count(); i++)
            {
                Item attributeName = paramItem.DataItems[i];
                Item attributeValue = attributeName.DataItems[0];
                Item attributeExist = attributeName.DataItems[1];
                string attr = attributeValue.GetString().ToLower();

                switch (attr)
                {
                    case E87CarrierAttibue.CARRIERID:
                        result.ObjectId = attributeExist.GetValue();
                        break;
                    case E87CarrierAttibue.CAPACITY:
                        result.Capacity = ItemUtil.GetUIntPropertyValue(attributeExist);
                        break;
                    case E87CarrierAttibue.CARRIERIDSTATUS:
                        // Enum values are cast from the integer without a range check, so a number
                        // with no named member is stored as is.
                        result.CarrierIdStatus = (CarrierIdStatus)ItemUtil.GetIntPropertyValue(attributeExist);
                        break;
                    case E87CarrierAttibue.CARRIERACCESSINGSTATUS:
                        result.CarrierAccessingStatus = (CarrierAccessingStatus)ItemUtil.GetIntPropertyValue(attributeExist);
                        break;
                    case E87CarrierAttibue.LOCATIONID:
                        result.LocationId = attributeExist.GetString();
                        break;
                    case E87CarrierAttibue.SLOTMAPSTATUS:
                        result.SlotMapStatus = (SlotMapStatus)ItemUtil.GetIntPropertyValue(attributeExist);
                        break;
                    case E87CarrierAttibue.SUBSTRATECOUNT:
                        result.SubstrateCount = ItemUtil.GetUIntPropertyValue(attributeExist);
                        break;
                    case E87CarrierAttibue.USAGE:
                        result.Usage = attributeExist.GetString();
                        break;
                    case E87CarrierAttibue.CARRIERCONTENTMAP:
                        result.ContentMap = HandleCarrierContentMap(attributeExist);
                        break;
                    case E87CarrierAttibue.SLOTMAP:
                        result.SlotMap = HandleE87CarrierSlotMap(attributeExist);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Each entry holding exactly two elements fills LotId from element 0 and SubstrateId from
        /// element 1. Any other entry is still added as an empty map, so the result keeps one map
        /// per slot. If any entry throws, the whole list is discarded and an empty list is
        /// returned, not a partial one.
        /// </summary>
        private List<E87CarrierContentMap> HandleCarrierContentMap(Item substrateInfo)
        {
            List<E87CarrierContentMap> result = new List<E87CarrierContentMap>();
            for (int i = 0; i < substrateInfo.Count(); i++)
            {
                Item contentMap = substrateInfo.DataItems[i];
                try
                {
                    E87CarrierContentMap map = new E87CarrierContentMap();
                    if (contentMap.Count() == 2)
                    {
                        map.LotId = contentMap.DataItems[0].GetString();
                        map.SubstrateId = contentMap.DataItems[1].GetValue();
                    }
                    result.Add(map);
                }
                catch
                {
                    // An empty list here means either an empty input or a failure part way
                    // through; the caller cannot tell which.
                    return new List<E87CarrierContentMap>();
                }
            }
            return result;
        }

        /// <summary>
        /// One status per element in input order, so index 0 of the result matches the first slot
        /// sent. As with the content map, one element that fails to convert empties the whole
        /// result.
        /// </summary>
        private List<SlotSubstrateStatus> HandleE87CarrierSlotMap(Item substrateInfo)
        {
            List<SlotSubstrateStatus> result = new List<SlotSubstrateStatus>();
            for (int i = 0; i < substrateInfo.Count(); i++)
            {
                Item substrateStatus = substrateInfo.DataItems[i];
                try
                {
                    SlotSubstrateStatus slotSubstrateStatus = (SlotSubstrateStatus)ItemUtil.GetIntPropertyValue(substrateStatus);
                    result.Add(slotSubstrateStatus);
                }
                catch
                {
                    return new List<SlotSubstrateStatus>();
                }
            }
            return result;
        }

        /// <summary>
        /// Element 0 is the port action name and element 1 the load port id passed to
        /// E87PortActionService; an id that does not parse becomes 0.
        /// </summary>
        private void HanldeS3F25Message(SecsMessage message)
        {
            Item messageItem = message.Data;
            Item name = messageItem.DataItems[0];
            string carrierTypeName = name.GetString();

            Item snumItem = messageItem.DataItems[1];
            int.TryParse(snumItem.GetValue(), out int snum);

            Item parameters = messageItem.DataItems[2];

            List<ItemParameter> tempParameter = HandleS3F25MessageParameter(parameters);

            SecsCAACK result = Singleton<E87PortActionService>.Instance.ActionService(carrierTypeName, (int)snum, tempParameter, out string reason);

            SecsMessage s = E87SecsMessageFactory.CreateS3F25ReplyMessage(ModuleName, message.Header, result, reason);
            m_secsGemEquipment?.SendMessage(s);
        }

        /// <summary>
        /// An array value is copied element by element into Values and leaves Value unset, while a
        /// scalar fills Value and leaves Values unset. For example, a pair ("ServiceStatus", 1)
        /// gives Name "ServiceStatus", IsArray false and Value "1".
        /// </summary>
        private List<ItemParameter> HandleS3F25MessageParameter(Item paramItem)
        {
            List<ItemParameter> result = new List<ItemParameter>();
            for (int i = 0; i < paramItem.Count(); i++)
            {
                Item attribute = paramItem.DataItems[i];
                ItemParameter param = new ItemParameter();
                Item attributeName = attribute.DataItems[0];
                param.Name = attributeName.GetString();
                Item attributeValue = attribute.DataItems[1];
                if (!attributeValue.IsArray)
                {
                    param.IsArray = false;
                    param.Value = attributeValue.GetValue();
                }
                else
                {
                    param.IsArray = true;
                    param.Values = new string[attributeValue.Count()];
                    for (int j = 0; j < attributeValue.Count(); j++)
                    {
                        param.Values[j] = attributeValue.DataItems[j].GetValue();
                    }
                }

                result.Add(param);
            }
            return result;
        }

        public void HanderTagRead(SecsMessage secsMessage)
        {
            Item messageItem = secsMessage.Data;
            Item nameItem = messageItem.DataItems[0];
            string carrierID = nameItem.GetString();

            // Element 0 is used as the load port name for the lookup.
            E87LoadPort loadPort = Singleton<E87LoadPortManager>.Instance.GetLoadPortByName(carrierID);

            // The result starts as performed and only drops when the port is missing or the read
            // returns nothing.
            SecsCAACK result = SecsCAACK.CommandHasBeenPerformed;
            string reason = StringUtil.None;
            string readTagValue = StringUtil.None;
            if (loadPort != null)
            {
                // The 2000 is passed to ReadRfid as its second argument; a null or empty tag value
                // counts as a failed read even if reason is left empty.
                readTagValue = loadPort.ReadRfid(out reason, 2000);
                if (string.IsNullOrEmpty(readTagValue))
                {
                    result = SecsCAACK.CommandCannotBePerformedNow;
                }
            }
            else
            {
                // A missing port gives a different code here than in HandleTagWrite, which answers
                // CommandCannotBePerformedNow for the same case.
                result = SecsCAACK.CouldNotPerformDueToOtherCondition;
                reason = carrierID + "ID no exist";
            }

            SecsMessage s = E87SecsMessageFactory.CreateS3F29ReplyMessage(ModuleName, secsMessage.Header, result, readTagValue, reason);
            m_secsGemEquipment?.SendMessage(s);
        }

        public void HandleTagWrite(SecsMessage secsMessage)
        {
            Item messageItem = secsMessage.Data;
            Item nameItem = messageItem.DataItems[0];
            string carrierID = nameItem.GetString();

            // Element 4 of the body holds the tag data to write; elements 1 to 3 are not read.
            Item ppidItem = messageItem.DataItems[4];
            string tagValue = ppidItem.GetString();

            E87LoadPort loadPort = Singleton<E87LoadPortManager>.Instance.GetLoadPortByName(carrierID);

            SecsCAACK result = SecsCAACK.CommandHasBeenPerformed;
            string reason = StringUtil.None;

            if (loadPort != null)
            {
                bool ok = loadPort.WriteRfid(tagValue, out reason);
                if (!ok)
                {
                    result = SecsCAACK.CommandCannotBePerformedNow;
                }
            }
            else
            {
                result = SecsCAACK.CommandCannotBePerformedNow;
                reason = carrierID + "ID no exist";
            }

            SecsMessage s = E87SecsMessageFactory.CreateS3F31ReplyMessage(ModuleName, secsMessage.Header, result, reason);
            m_secsGemEquipment?.SendMessage(s);
        }

        /// <summary>
        /// S14F1 GetAttr for carriers: element 2 lists the carrier ids and element 4 the attribute
        /// ids, an empty list asking for every attribute. An unknown carrier is passed on as null.
        /// </summary>
        public void HandleGetAttr(SecsMessage secsMessage)
        {
            Item messageItem = secsMessage.Data;
            Item objIdListItem = messageItem.DataItems[2];
            List<string> objIds = new List<string>();
            List<E87Carrier> carriers = new List<E87Carrier>();
            for (int i = 0; i < objIdListItem.Count(); i++)
            {
                string objId = objIdListItem.DataItems[i].GetString();
                objIds.Add(objId);
                // A null is added even for an unknown id, so carriers keeps the same length and
                // order as objIds and index i in one list matches index i in the other.
                carriers.Add(Singleton<E87CarrierManager>.Instance.GetCarrier(objId));
            }

            Item attrIdListItem = messageItem.DataItems[4];
            List<string> attrIds = new List<string>();
            for (int i = 0; i < attrIdListItem.Count(); i++)
            {
                attrIds.Add(attrIdListItem.DataItems[i].GetString());
            }

            SecsMessage s = E87SecsMessageFactory.CreateS14F2ReplyMessage(ModuleName, secsMessage.Header, objIds, carriers, attrIds);
            m_secsGemEquipment?.SendMessage(s);
        }

        public void HandleChangeAccess(SecsMessage secsMessage)
        {
            Item messageItem = secsMessage.Data;
            Item accessModeItem = messageItem.DataItems[0];
            // Element 0 is cast to LoadPortAccessMode without a range check; element 1 lists the
            // port ids to change.
            LoadPortAccessMode loadPortAccessMode = (LoadPortAccessMode)ItemUtil.GetIntPropertyValue(accessModeItem);
            Item loadPortIdListItem = messageItem.DataItems[1];
            List<int> loadportids = new List<int>();
            E87LoadPortManager lpManager = Singleton<E87LoadPortManager>.Instance;
            // An empty id list applies the mode to every port id returned by GetAids.
            if (loadPortIdListItem.Count() == 0)
            {
                loadportids.AddRange(lpManager.GetAids());
            }
            else
            {
                for (int i = 0; i < loadPortIdListItem.Count(); i++)
                {
                    Item loadPortIdItem = loadPortIdListItem.DataItems[i];
                    int loadportId = ItemUtil.GetIntPropertyValue(loadPortIdItem);
                    loadportids.Add(loadportId);
                }
            }

            // Only failures are recorded: rulesIds, results and reasons grow together, one entry
            // per failed port, so all three are empty when every port changed. For example, ids
            // [1, 5] with port 1 changing and port 5 missing give rulesIds [5], results [48] and
            // reasons ["LoadPort 5 no exist"].
            List<int> rulesIds = new List<int>();
            List<int> results = new List<int>();
            List<string> reasons = new List<string>();
            string reason = StringUtil.None;
            for (int i = 0; i < loadportids.Count(); i++)
            {
                E87LoadPort lp = lpManager.GetLoadPort(loadportids[i]);
                if (lp != null)
                {
                    bool ret = lp.ChangeAccess(loadPortAccessMode, out reason);
                    if (!ret)
                    {
                        // A port that exists but refuses the change is recorded with code 49 and
                        // its own PortId, while a missing port gets code 48 and the id as sent.
                        results.Add(49);
                        rulesIds.Add(lp.PortId);
                        reasons.Add(reason);
                    }
                }
                else
                {
                    results.Add(48);
                    rulesIds.Add(loadportids[i]);
                    reasons.Add(string.Format("LoadPort {0} no exist", loadportids[i]));
                }
            }

            SecsMessage s = E87SecsMessageFactory.CreateS3F27ReplyMessage(ModuleName, secsMessage.Header, rulesIds, results, reasons);
            m_secsGemEquipment?.SendMessage(s);
        }
    }
}
