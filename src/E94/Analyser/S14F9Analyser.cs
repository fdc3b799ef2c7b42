/*
 * Handles two incoming host messages for control jobs and answers each one. Analyse reads the
 * stream and function from the header and routes S14F9 to control-job creation and S16F27 to a
 * control-job command. Any other pair is ignored, and true is returned in every case. Creation
 * works in a fixed order: it parses the attribute list into an E94ControlJob, checks the required
 * attributes, asks E94ControlJobManager whether the job may be queued, has E94ControlJobService
 * create it, and only then enqueues it. Both paths build their reply through
 * SecsReplyMessageFactory and send it only when m_secsGemEquipment is set.
 */
using System;
using System.Collections.Generic;
using Aitex.Core.Util;
using SecsGem.Core.Application;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.E94.Model;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Utility;

namespace SecsGem.Core.Application.E94.Analyser
{
    class S14F9Analyser : SecsGem.Core.Application.Analyser
    {

        public override bool Analyse(SecsGem.Core.SecsMessage secsMessage)
        {

            // The key is built from the header numbers, so a message with stream 14 and function 9
            // becomes "S14F9" and matches the first case.
            string message = $"S{secsMessage.Header.Stream}F{secsMessage.Header.Function}";

            switch (message)
            {
                case "S14F9":
                    Analyse14F9(secsMessage);
                    break;

                case "S16F27":
                    Analyse16F27(secsMessage);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Walks the ObjSpec list, filling one E94ControlJob and recording each attribute name it
        /// sees. The first malformed entry stops the walk and leads to a NotAccepted reply carrying
        /// errorMessage.
        /// </summary>
        public void Analyse14F9(SecsMessage _s14f9)
        {
            E94ControlJob e94ControlJob = new E94ControlJob();
            // ObjSpec is the third data item. With two or fewer items it is null, bValid starts
            // false and the loop below never runs.
            ItemModel.Item ObjSpec = _s14f9.Data.Count() > 2 ? _s14f9.Data.DataItems[2] : null;
            List<string> lstTag = new List<string>();
            bool bValid = ObjSpec != null;
            string errorMessage = bValid ? "" : "S14F9 ObjSpec Error.";
            for (int i = 0; bValid && i < ObjSpec.Count(); i++)
            {
                ItemModel.Item I2 = ObjSpec.DataItems[i];
                // Every entry must be a pair of attribute name and value; a missing or shorter
                // entry rejects the whole request.
                if (I2 == null || I2.Count() < 2)
                {
                    bValid = false;
                    errorMessage = "S14F9 ObjSpec Error.";
                    break;
                }
                ItemModel.Item I2_I1 = I2.DataItems[0];
                string tag = I2_I1.GetString();
                ItemModel.Item I2_I2 = I2.DataItems[1];
                // Names are matched in lower case, so "ObjID" and "objid" are treated alike. Names
                // with no case here are skipped but are still recorded in lstTag.
                switch (tag.ToLower())
                {
                    case "objid":
                        e94ControlJob.ObjectId = I2_I2.GetValue();
                        break;

                    case "procjobid":
                        e94ControlJob.CurrentProcessJobId = I2_I2.GetValue();
                        break;

                    case "dataseg":
                        e94ControlJob.DataCollectionPlan = I2_I2.GetValue();
                        break;

                    case "inspec":
                        e94ControlJob.CarrierInputSpec = ItemUtil.GetStringListPropertyValue(I2_I2);
                        break;

                    case "outspec":
                        // The helper resets errorMessage to empty on success, so only a non-empty
                        // value signals a failed parse here.
                        e94ControlJob.MtrlOutSpec = AnalyzeMaterialOutSpec(I2_I2, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            bValid = false;
                        }
                        break;

                    case "outbystatus":
                        e94ControlJob.MtrlOutByStatus = AnalyzeMaterialOutByStatus(I2_I2, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            bValid = false;
                        }
                        break;

                    case "pauseevent":
                        e94ControlJob.PauseEvent = ItemUtil.GetIntListPropertyValue(I2_I2);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            bValid = false;
                        }
                        break;

                    case "procspec":
                        e94ControlJob.ProcessingCtrlSpec = AnalyzeProcessJobSpec(I2_I2, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            bValid = false;
                        }
                        break;

                    case "procorder":
                        // ProcOrder must be an integer item, whose value is cast directly to
                        // E94ProcessOrderMgmt.
                        if (ItemUtil.IsInteger(I2_I2))
                        {
                            e94ControlJob.ProcessOrderMgmt = (E94ProcessOrderMgmt)ItemUtil.GetIntPropertyValue(I2_I2);
                        }
                        else
                        {
                            bValid = false;
                            errorMessage = "S14F9 ObjSpec Error.";
                        }
                        break;

                    case "stmethod":
                        // StMethod is accepted only in Boolean format; any other format rejects
                        // the request.
                        if (I2_I2.Format == SecsGem.Core.DataFormat.Boolean)
                        {
                            e94ControlJob.StartMethod = ItemUtil.GetBoolPropertyValue(I2_I2);

                        }
                        else
                        {
                            bValid = false;
                            errorMessage = "S14F9 ObjSpec Error.";
                        }
                        break;
                }
                // The tag is recorded even when its entry has just failed, before the loop exits.
                lstTag.Add(tag.ToLower());
                if (!bValid)
                {
                    break;
                }
            }

            SecsMessage s14f10 = null;
            SecsOBJACK ack = SecsOBJACK.Accepted;
            if (!bValid)
            {
                ack = SecsOBJACK.NotAccepted;
            }
            else
            {
                // Required attributes are checked only after every entry has parsed, so a parse
                // error is reported ahead of a missing attribute.
                bool bOK = CheckAttribute(lstTag, out errorMessage);
                if (!bOK)
                {
                    ack = SecsOBJACK.NotAccepted;
                }
                else
                {
                    // The manager is asked first and then the service creates the job. Each step
                    // writes its own reason into errorMessage when it refuses.
                    bool bQueue = E94ControlJobManager.Instance.CheckEnqueue(e94ControlJob, out errorMessage);
                    if (bQueue)
                    {
                        bQueue = E94ControlJobService.Instance.CreateControlJob(e94ControlJob, EquipmentCommand, out errorMessage);
                        if (bQueue)
                        {
                            // State and creation time are set before EnQueue, so the queued job
                            // already carries them.
                            e94ControlJob.State = E94ControlJobState.Queued;
                            e94ControlJob.CreateTime = DateTime.Now;
                            E94ControlJobManager.Instance.EnQueue(e94ControlJob);
                        }
                        else
                        {
                            ack = SecsOBJACK.NotAccepted;
                        }
                    }
                    else
                    {
                        ack = SecsOBJACK.NotAccepted;
                    }
                }
            }
            // The reply echoes the request header and data together with the acknowledge code and
            // whatever reason the failing step left in errorMessage.
            s14f10 = SecsReplyMessageFactory.CreateS14F9ReplyMessage(ModuleName,
                _s14f9.Header, _s14f9.Data, ack, errorMessage);
            if (m_secsGemEquipment != null)
            {
                m_secsGemEquipment.SendMessage(s14f10);
            }
        }

        /// <summary>
        /// Each element must be a list whose first item is a destination string and whose second is
        /// an integer material status. Any exception while reading an element discards everything
        /// parsed so far and returns an empty list with errorMsg set, so callers never get a
        /// partial result.
        /// </summary>
        public List<E94MaterialOutStatus> AnalyzeMaterialOutByStatus(ItemModel.Item item, out string errorMsg)
        {
            errorMsg = "";
            List<E94MaterialOutStatus> lstMOAutoStatus = new List<E94MaterialOutStatus>();
            for (int i = 0; i < item.Count(); i++)
            {
                try
                {
                    ItemModel.Item I1 = item.DataItems[i];
                    E94MaterialOutStatus status = new E94MaterialOutStatus();
                    status.Destination = I1.DataItems[0].GetString();
                    status.MaterialStatus = ItemUtil.GetIntPropertyValue(I1.DataItems[1]);
                    lstMOAutoStatus.Add(status);
                }
                catch
                {
                    errorMsg = "MaterialOutStatus Error.";
                    return new List<E94MaterialOutStatus>();
                }
            }
            return lstMOAutoStatus;
        }

        /// <summary>
        /// Each element is read as four items in order: source carrier id, source slot list,
        /// destination carrier id and destination slot list. A failure anywhere yields an empty
        /// list and "OutSpec Error.".
        /// </summary>
        private List<E94MaterialOutMap> AnalyzeMaterialOutSpec(ItemModel.Item item, out string errorMsg)
        {
            errorMsg = "";
            List<E94MaterialOutMap> lstMaterialOutMap = new List<E94MaterialOutMap>();
            for (int i = 0; i < item.Count(); i++)
            {
                ItemModel.Item outSpec = item.DataItems[i];
                try
                {
                    E94MaterialOutMap materialOutMap = new E94MaterialOutMap();
                    materialOutMap.SourceCarrierId = outSpec.DataItems[0].GetString();
                    materialOutMap.SourceSubstrateLocations = ItemUtil.GetIntListPropertyValue(outSpec.DataItems[1]);
                    materialOutMap.DestinationCarrierId = outSpec.DataItems[2].GetString();
                    materialOutMap.DestinationSubstrateLocations = ItemUtil.GetIntListPropertyValue(outSpec.DataItems[3]);
                    lstMaterialOutMap.Add(materialOutMap);
                }
                catch
                {
                    errorMsg = "OutSpec Error.";
                    return new List<E94MaterialOutMap>();
                }
            }
            return lstMaterialOutMap;
        }

        /// <summary>
        /// Each element holds a process job id, a control-rule item and an output rule. An empty
        /// control-rule item leaves ControlRule unset; otherwise its first two items become the
        /// rule name and value. OutputRule goes through Int32.Parse, so a value of "2" gives 2,
        /// while a non-numeric value throws and ends in an empty list with "ProcSpec Error.".
        /// </summary>
        private List<E94ProcessJobRule> AnalyzeProcessJobSpec(ItemModel.Item item, out string errorMsg)
        {
            errorMsg = "";
            List<E94ProcessJobRule> lstProJobRule = new List<E94ProcessJobRule>();
            for (int i = 0; i < item.Count(); i++)
            {
                try
                {
                    E94ProcessJobRule procJobRule = new E94ProcessJobRule();
                    ItemModel.Item I1 = item.DataItems[i];
                    ItemModel.Item I1_I1 = I1.DataItems[0];
                    procJobRule.ProcessJobId = I1_I1.GetString();
                    ItemModel.Item I1_I2 = I1.DataItems[1];
                    if (I1_I2.Count() != 0)
                    {
                        ItemModel.Item I1_I2_I1 = I1_I2.DataItems[0];

                        E94ControlRule controlRule = new E94ControlRule();
                        controlRule.RuleName = I1_I2_I1.GetString();
                        ItemModel.Item I1_I2_I2 = I1_I2.DataItems[1];
                        controlRule.RuleValue = I1_I2_I2.GetString();
                        procJobRule.ControlRule = controlRule;

                    }
                    ItemModel.Item I1_I3 = I1.DataItems[2];
                    procJobRule.OutputRule = Int32.Parse(I1_I3.GetValue());
                    lstProJobRule.Add(procJobRule);
                }
                catch
                {
                    errorMsg = "ProcSpec Error.";
                    return new List<E94ProcessJobRule>();
                }
            }

            return lstProJobRule;
        }

        /// <summary>
        /// Checks the required names in a fixed order and reports only the first missing one. With
        /// the tags objid, inspec and procorder, the objid and inspec checks pass and the outspec
        /// check fails. Only OutSpec is named in errorMessage, even though ProcSpec and StMethod
        /// are also absent.
        /// </summary>
        private bool CheckAttribute(List<string> lstTag, out string errorMessage)
        {
            errorMessage = "";

            if (!lstTag.Contains("objid"))
            {
                errorMessage = "Attribute Error, lsk ObjID.";
                return false;
            }
            else if (!lstTag.Contains("inspec"))
            {
                errorMessage = "Attribute Error, lsk InSpec.";
                return false;
            }
            else if (!lstTag.Contains("outspec"))
            {
                errorMessage = "Attribute Error, lsk OutSpec.";
                return false;
            }
            else if (!lstTag.Contains("procspec"))
            {
                errorMessage = "Attribute Error, lsk ProcSpec.";
                return false;
            }
            else if (!lstTag.Contains("procorder"))
            {
                errorMessage = "Attribute Error, lsk ProcOrder.";
                return false;
            }
            else if (!lstTag.Contains("stmethod"))
            {
                errorMessage = "Attribute Error, lsk StMethod.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the object id and command code, confirms that the job exists and that the code
        /// names an E94ControlJobCommand member, then runs the command. The reply carries the final
        /// bValid and errorMessage.
        /// </summary>
        public void Analyse16F27(SecsMessage _s16f27)
        {
            string objId = "";
            byte controlState = 0;
            string errorMessage = "";
            // At least three data items are required; the id and command come from the first two.
            bool bValid = _s16f27.Data.Count() > 2;

            if (bValid)
            {
                objId = _s16f27.Data.DataItems[0].GetString();
                string temp = _s16f27.Data.DataItems[1].GetValue();
                // The command is parsed from the item's string value as a byte. "3" gives 3, while
                // "300" or a non-numeric string fails and leads to a format error.
                bValid = Byte.TryParse(temp, out controlState);
            }

            if (bValid)
            {
                ItemModel.Item EnparamImmValue = _s16f27.Data.DataItems[2];
                if (EnparamImmValue != null && EnparamImmValue.Count() > 1)
                {
                    string data = EnparamImmValue.DataItems[0].GetString();
                    ItemModel.Item varList = EnparamImmValue.DataItems[1];
                }
            }


            // Checks run in the order format, existence, then command support, and only the first
            // failure sets the message.
            if (!bValid)
            {
                errorMessage = "S16F27 Format Error.";
            }
            else if (!E94ControlJobManager.Instance.IsControlJobExist(objId))
            {
                errorMessage = "Can not find specified ObjId:" + objId;
                bValid = false;
            }
            else
            {
                bool bExist = IsE94ControlJobCommand((E94ControlJobCommand)controlState);
                if (!bExist)
                {
                    errorMessage = $"Can not support specifiedPrJobCmd:{controlState}";

                    bValid = false;
                }
                else
                {
                    bValid = SendControlJobOperation(objId, controlState, out errorMessage);
                }
            }
            var s16f28 = SecsReplyMessageFactory.CreateS16F27ReplyMessage(ModuleName, _s16f27.Header, bValid, errorMessage);

            if (m_secsGemEquipment != null)
            {
                m_secsGemEquipment.SendMessage(s16f28);
            }
        }

        /// <summary>
        /// Maps the command code to one E94ControlJobService call and returns that call's result
        /// and message. A code with no case here returns true with an empty message; Analyse16F27
        /// filters codes through IsE94ControlJobCommand before calling.
        /// </summary>
        public bool SendControlJobOperation(string ojbId, byte controlState, out string errorMsg)
        {
            errorMsg = "";
            switch (controlState)
            {
                case (byte)E94ControlJobCommand.CJStart:
                    return E94ControlJobService.Instance.StartJob(ojbId, out errorMsg);

                case (byte)E94ControlJobCommand.CJStop:
                    return E94ControlJobService.Instance.StopJob(ojbId, out errorMsg);

                case (byte)E94ControlJobCommand.CJAbort:
                    return E94ControlJobService.Instance.AbortJob(ojbId, out errorMsg, "");

                case (byte)E94ControlJobCommand.CJPause:
                    return E94ControlJobService.Instance.PauseJob(ojbId, out errorMsg);

                case (byte)E94ControlJobCommand.CJResume:
                    return E94ControlJobService.Instance.ResumeJob(ojbId, out errorMsg);

                case (byte)E94ControlJobCommand.CJCancel:
                    return E94ControlJobService.Instance.CancelJob(ojbId, out errorMsg);

                case (byte)E94ControlJobCommand.CJDeselect:
                    return E94ControlJobService.Instance.DeSelectJob(ojbId, out errorMsg);

                default:
                    break;
            }

            return true;

        }

        public bool IsE94ControlJobCommand(E94ControlJobCommand jobCommand)
        {
            // Casting a byte to the enum never fails, so this check is what rejects values that
            // have no named member.
            return Enum.IsDefined(typeof(E94ControlJobCommand), jobCommand);
        }
    }
}
