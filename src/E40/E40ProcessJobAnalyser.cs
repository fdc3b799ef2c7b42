/*
 * Handles incoming stream 16 process-job requests from the host. Analyse turns the header's stream
 * and function into an "SxFy" key and hands the message to one handler. That handler parses the
 * data item tree, asks E40ProcessJobService or E40ProcessJobManager to act, and sends a reply
 * built by E40ProcessJobMessageFactory. Create requests go through ParseProcessJob and its
 * helpers, which read fixed positions in the item list into an E40ProcessJob. Set requests check
 * every job before changing any. A malformed item, such as a missing position or text that
 * int.Parse or bool.Parse rejects, throws out of the handler before its reply is sent.
 */
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.Application.E40.SecsMessageBuilder;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E40
{
    /// <summary>
    /// E40 ProcessJob Message处理类
    /// </summary>
    public class E40ProcessJobAnalyser : Analyser
    {
        #region 公共方法

        /// <summary>
        /// Returns true whenever the message is one of the six requests handled here, whether or
        /// not the request itself succeeded. Any other stream/function returns false without
        /// touching the message.
        /// </summary>
        public override bool Analyse(SecsMessage secsMessage)
        {
            // The key is built as text to match the MessageID string constants: stream 16 function
            // 11 gives "S16F11".
            string log = string.Format("S{0}F{1}", secsMessage.Header.Stream, secsMessage.Header.Function);
            switch(log)
            {
                case MessageID.S16F11:
                    DoProcessJob(ModuleName, secsMessage);
                    break;
                case MessageID.S16F5: 
                    ProcessJobDelete(ModuleName, secsMessage);
                    break;
                case MessageID.S16F15: 
                    ProcessJobSetCreate(ModuleName, secsMessage);
                    break;
                case MessageID.S16F17: 
                    ProcessJobSetDelete(ModuleName, secsMessage);
                    break;
                case MessageID.S16F19: 
                    ProcessJobGetAllJobs(ModuleName, secsMessage);
                    break;
                case MessageID.S16F21:
                    ProcessJobGetSpace(secsMessage);
                    break;
                default:
                    return false;
            }
            return true;
        }

        #endregion

        #region 私有方法

        #region ProcessJob Command

        /// <summary>
        /// SEMI Requirement:Create a job according to the parameter in the MSG.
        /// </summary>
        /// <param name="msgModuleName"></param>
        /// <param name="secsMessage"></param>
        private void DoProcessJob(string msgModuleName, SecsMessage secsMessage)
        {
            var item = secsMessage.Data;
            // Index 1 makes ParseProcessJob skip the first element of the top-level list, so the
            // job fields start at the second element.
            var process = ParseProcessJob(item, 1);
            
            string reason = string.Empty;
            // CreateProcessJob validates the job, checks queue space for one job, asks the
            // equipment to create it and only then stores it. reason carries the message of
            // whichever step failed.
            bool ret = Singleton<E40ProcessJobService>.Instance.CreateProcessJob(process, m_equipmentCommand, out reason);

            // The reply echoes the parsed job ID and the success flag whether or not creation
            // succeeded.
            var replyMsg = E40ProcessJobMessageFactory.CreateS16F11ReplyMessage(msgModuleName, secsMessage.Header, process.ObjId, ret, reason);
            // With no equipment connection set, the request is still handled but no reply is sent.
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        /// <summary>
        /// SEMI Requirement:Create a multi job according to the parameter in the MSG.
        /// </summary>
        /// <param name="msgModuleName"></param>
        /// <param name="secsMessage"></param>
        private void ProcessJobSetCreate(string msgModuleName, SecsMessage secsMessage)
        {
            var item = secsMessage.Data;
            // The second top-level element is the list of jobs. Each job's fields start at
            // position 0 inside its own list, unlike S16F11.
            var item2 = item.DataItems[1];
            //Analyse processJobs
            var processJobList = new List<E40ProcessJob>();
            var processJobIdList = new List<string>();
            for (int i = 0; i < item2.Count(); i++)
            {
                var process = ParseProcessJob(item2.DataItems[i], 0);
                processJobList.Add(process);
                processJobIdList.Add(process.ObjId);
            }

            string reason = string.Empty;
            //Check Space Enough Or Not
            bool ret = true;
            // Every job is checked with the full set size as the count, so a set that does not fit
            // is refused as a whole. With 3 free places and 4 jobs, the first check fails and
            // nothing is created.
            for (int i = 0; i < processJobList.Count; i++)
            {
                ret = E40ProcessJobManager.Instance.CheckEnqueue(processJobList[i], processJobList.Count, out reason);
                if (!ret)
                    break;
            }

            // Creation only starts once every job has passed both the queue checks and the
            // validity checks.
            if (ret)
            {
                for (int i = 0; i < processJobList.Count; i++)
                {
                    ret = E40ProcessJobService.Instance.CheckProcessJobValid(processJobList[i], out reason);
                    if (!ret)
                        break;
                }

                // Jobs are created in order and the loop stops at the first failure. Jobs created
                // before that failure stay stored, and ret and reason describe the failure.
                for (int i = 0; ret && i < processJobList.Count; i++)
                {
                    ret = E40ProcessJobService.Instance.CreateProcessJob(processJobList[i], m_equipmentCommand, out reason);
                }
            }
            // The reply lists every parsed job ID, including IDs of jobs that were not created.
            var replyMsg = E40ProcessJobMessageFactory.CreateS16F15ReplyMessage(msgModuleName, secsMessage.Header, processJobIdList, ret, reason);
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        /// <summary>
        /// Reads six consecutive elements starting at index: job ID, material type, carrier/slot
        /// list, processing control spec, start flag and pause events. No position is
        /// length-checked, so a short list throws.
        /// </summary>
        private E40ProcessJob ParseProcessJob(Item item, int index)
        {
            var process = new E40ProcessJob();

            Item temItem = item.DataItems[index];
            process.ObjId = temItem.GetString();

            Item temItem1 = item.DataItems[index + 1];
            long mlt = -1;
            // A value that does not parse leaves mlt at 0, because TryParse overwrites the -1.
            // Only a value of 13 gives Web; every other value gives Undefined, which
            // CheckProcessJobValid rejects later.
            long.TryParse(temItem1.GetValue(), out mlt);
            process.MtlType = mlt == 13 ? SecsGem.Core.E40.MtlType.Web : SecsGem.Core.E40.MtlType.Undefined;

            ParseCarrierSlots(item.DataItems[index + 2], process); // Carrier Slots

            ParseProcessingCtrlSpec(item.DataItems[index + 3], process); // Process Recipe Select

            //Is Start
            Item startItem = item.DataItems[index + 4];
            // bool.Parse accepts only "true" or "false" text, without regard to case, and throws
            // on anything else.
            var ise = bool.Parse(startItem.GetValue());
            process.ProcessStart = ise;

            //Pause Event
            Item pauseEvent = item.DataItems[index + 5];
            for (int i = 0; i < pauseEvent.Count(); i++)
            {
                Item pause = pauseEvent.DataItems[i];
                // Each pause event's text must parse as an int. One bad entry throws and abandons
                // the whole request.
                var e = int.Parse(pause.GetValue());
                process.PauseEvent.Add(e);
            }

            return process;
        }

        /// <summary>
        /// Each child that is itself a list becomes a carrier with slots. Any other child is taken
        /// as a material name, so one job can collect both kinds in arrival order.
        /// </summary>
        private void ParseCarrierSlots(Item carrierSlotsItem, E40ProcessJob process)
        {
            for (int i = 0; i < carrierSlotsItem.Count(); i++)
            {
                var childItem = carrierSlotsItem.DataItems[i];
                if (childItem.IsArray)
                {
                    var carrierSlot = ParseCarrierSlot(childItem);
                    process.CarrierSlots.Add(carrierSlot);
                }
                else
                {
                    process.MetrialNameList.Add(childItem.GetString());
                }
            }
        }

        /// <summary>
        /// Expects a list whose first element is the carrier ID and whose second is the list of
        /// slot numbers. Each slot number is read through ItemUtil.GetIntPropertyValue.
        /// </summary>
        private E40ProcessJobCarrierSlot ParseCarrierSlot(Item item)
        {
            var carrierSlot = new E40ProcessJobCarrierSlot();
            carrierSlot.CarrierId = item.DataItems[0].GetString();
            var slotList = item.DataItems[1];
            for (int i = 0; i < slotList.Count(); i++)
            {
                carrierSlot.Slots.Add(ItemUtil.GetIntPropertyValue(slotList.DataItems[i]));
            }
            return carrierSlot;
        }

        private void ParseProcessingCtrlSpec(Item procCtlSpecItem, E40ProcessJob process)
        {
            var item = procCtlSpecItem.DataItems[0];
            var prm = int.Parse(item.GetValue());
            // The cast does not check the range, so any parsed integer is stored even if it names
            // no E40ProcessRecipeMethod member.
            process.ProcessRecipeMethod = (E40ProcessRecipeMethod)prm;


            Item recipeMethodItem = procCtlSpecItem.DataItems[1];
            process.RecipeId = recipeMethodItem.GetString();

            Item varListItem = procCtlSpecItem.DataItems[2];
            for (int i = 0; i < varListItem.Count(); i++)
            {
                Item varItem = varListItem.DataItems[i];
                    E40RecipeVariable recipeVariable = new E40RecipeVariable();

                    var vri = varItem.DataItems[0];
                    recipeVariable.RecipeVariableName = vri.GetString();
                    // The variable value is kept as the raw Item, so its SECS type and any nesting
                    // travel with the job unchanged.
                    recipeVariable.RecipeVariableValue = varItem.DataItems[1];
                    process.RecipeVariables.Add(recipeVariable);
            }
        }

        /// <summary>
        /// SEMI Requirement:Get Process job info.
        /// </summary>
        /// <param name="msgModuleName"></param>
        /// <param name="secsMessage"></param>
        private void ProcessJobGetAllJobs(string msgModuleName, SecsMessage secsMessage)
        {
            // The manager returns a new list of the stored jobs, so building the reply does not
            // change the stored collection.
            var procs = E40ProcessJobManager.Instance.GetAllProcessJobs();

            var replyMsg = E40ProcessJobMessageFactory.CreateS16F19ReplyMessage(msgModuleName, secsMessage.Header, procs);
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        /// <summary>
        /// SEMI Requirement:Get Process job space.
        /// </summary>
        /// <param name="secsMessage"></param>
        private void ProcessJobGetSpace(SecsMessage secsMessage)
        {
            // Space is the number of free places left under the queue's fixed limit.
            var space = E40ProcessJobManager.Instance.GetProcessJobSpace();

            var replyMsg = E40ProcessJobMessageFactory.CreateS16F21ReplyMessage(secsMessage.Header, space);
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        /// <summary>
        /// SEMI Requirement:Delete a job.
        /// </summary>
        /// <param name="msgModuleName"></param>
        /// <param name="secsMessage"></param>
        private void ProcessJobSetDelete(string msgModuleName, SecsMessage secsMessage)
        {
            // The data item is a flat list of job IDs. An empty list passes every check and gets a
            // success reply.
            var processIds = ParseProcessJobSetDelete(secsMessage.Data);
            string reason = string.Empty;

            bool ret = true;
            // All IDs are checked before any is removed. One unknown ID, or one job outside the
            // queued, setting-up, waiting-for-start or paused states, refuses the whole set.
            for(int i = 0; i < processIds.Count; i ++)
            {
                ret = E40ProcessJobManager.Instance.CheckDequeue(processIds[i], out reason);
                if (!ret)
                    break;
            }

            if (ret)
            {
                for (int i = 0; i < processIds.Count; i++)
                {
                    // Dequeue removes each job from the queue, the ID map and the carrier index.
                    E40ProcessJobManager.Instance.Dequeue(processIds[i]);
                }
            }

            var replyMsg = E40ProcessJobMessageFactory.CreateS16F17ReplyMessage(msgModuleName, secsMessage.Header, ret, processIds, reason);
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        private List<string> ParseProcessJobSetDelete(Item item)
        {
            var processIds = new List<string>();

            for (int i = 0; i < item.Count(); i++)
            {
                processIds.Add(item.DataItems[i].GetString());
            }

            return processIds;
        }

        /// <summary>
        /// SEMI Requirement:Execute a command on a process job according to the parameter in the MSG.
        /// </summary>
        /// <param name="msgModuleName"></param>
        /// <param name="secsMessage"></param>
        private void ProcessJobDelete(string msgModuleName, SecsMessage secsMessage)
        {
            // The request runs a named command against one job. Element 1 is the job ID, element 2
            // is the command name and element 3 is the parameter list; element 0 is not read.
            var item = secsMessage.Data;
            var command = new E40ProcessJobCommand();

            Item temItem = item.DataItems[1];
            command.ProcessJobId = temItem.GetString();

            Item temItem1 = item.DataItems[2];
            command.CommandName = temItem1.GetString();

            Item paraItem = item.DataItems[3];
            for (int i = 0; i < paraItem.DataItems.Count; i++)
            {
                E40ProcessJobCommandParameter para = ParseCommandPara(paraItem.DataItems[i]);
                command.Parameters.Add(para);
            }

            string reason = string.Empty;
            // ExeCommand fails with a "not exists" reason when the ID is unknown. Otherwise the
            // equipment command decides both the result and the reason.
            bool ret = E40ProcessJobManager.Instance.ExeCommand(command, out reason);

            var replyMsg = E40ProcessJobMessageFactory.CreateS16F5ReplyMessage(msgModuleName, secsMessage.Header, command.ProcessJobId, ret, reason);
            m_secsGemEquipment?.SendMessage(replyMsg);
        }

        /// <summary>
        /// Each parameter is a name/value pair. The value stays a raw Item until ExeCommand reads
        /// it with GetValue.
        /// </summary>
        private E40ProcessJobCommandParameter ParseCommandPara(Item item)
        {
            var para = new E40ProcessJobCommandParameter();

            Item pane = item.DataItems[0];
            para.ParameterName = pane.GetString();

            para.ParameterValue = item.DataItems[1];

            return para;
        }

        #endregion

        #endregion
    }
}
