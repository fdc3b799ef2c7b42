using SecsGem.Core.Application.E40.Model;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using Aitex.Core.Util;
using System;
using SecsGem.Core.Variables;
using System.Collections.Generic;
using SecsGem.Core.EnumData;
using SecsGem.Core.Model;

namespace SecsGem.Core.Application.E40
{
    /// <summary>
    /// Builds the process-job (S16) messages: primary alert and event messages, and replies that
    /// reuse the incoming header through the reply header builder.
    /// </summary>
    public class E40ProcessJobMessageFactory
    {
        /// <summary>
        /// Create S16F7 Event Message ,Process job milestone alert
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="deviceId"></param>
        /// <param name="jobId"></param>
        /// <param name="jobMilestone"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F7EventMessage(string moduleName, ushort deviceId, string jobId,
            E40ProcessJobMilestone jobMilestone, bool result, string reason)
        {
            // Primary header for S16F7 with the data header type. Replies use BuilderReplyHeader
            // instead, so they pair with the host's request.
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderPrimaryHeader(
              deviceId, 16, 7, HeaderType.Data, 0, 0);

            var eventData = new ListItem();
            // The timestamp uses the module's configured time format, so the time string's length
            // and layout depend on that setting.
            var jobTime = DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(moduleName));
            var timeItem = new StringItem(DataFormat.ASCII, jobTime, SecsGemDataUtil.GetEncoding(moduleName));
            eventData.AddItem(timeItem);
            var projobItem = new StringItem(DataFormat.ASCII, jobId, SecsGemDataUtil.GetEncoding(moduleName));
            eventData.AddItem(projobItem);
            // The milestone is sent as its enum's integer value. Renumbering the enum changes what
            // the host receives.
            var milestoneItem = new LongItem((int)jobMilestone);
            eventData.AddItem(milestoneItem);

            // The acknowledge item goes last, after time, job id and milestone. The host reads the
            // body by position.
            var acknowledgeItem = SecsMessageFactory.CreateS16Acknowledge(moduleName, result, reason);
            eventData.AddItem(acknowledgeItem);
            return new SecsMessage(header, eventData);
        }

        

        /// <summary>
        /// The body is CEID, time, job id and then one list of &lt;id, value&gt; pairs, one pair per
        /// report variable. dvid and objDvid may be null, and they supply values for data variables
        /// by logical name.
        /// </summary>
        public static SecsMessage CreateS16F9EventMessage(string moduleName, ushort deviceId, string jobId,
            CollectionEvent collectionEvent, Dictionary<string,string> dvid, Dictionary<string, object> objDvid)
        {
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderPrimaryHeader(
              deviceId, 16, 9, HeaderType.Data, 0, 0);

            //CEID Data
            var eventData = new ListItem();

            //Event list<STATUE CEED,TIME,JOBID>
            var idItem = new IntItem((int)collectionEvent.Id);
            // The CEID has to be the first element, with time and job id after it. The list of
            // variable pairs follows these three.
            eventData.AddItem(idItem);

            //Time Event
            var jobTime = DateTime.Now.ToString(SecsGemDataUtil.GetSystemTimeFormat(moduleName));
            var timeItem = new StringItem(DataFormat.ASCII, jobTime, SecsGemDataUtil.GetEncoding(moduleName));
            eventData.AddItem(timeItem);

            //Jobid Event
            var projobItem = new StringItem(DataFormat.ASCII, jobId, SecsGemDataUtil.GetEncoding(moduleName));
            eventData.AddItem(projobItem);


            //Event list<SVID DATA>
            var vidList = new ListItem();
            AddReportItem(moduleName, collectionEvent, vidList, dvid, objDvid);
            eventData.AddItem(vidList);

            return new SecsMessage(header, eventData);
        }

        /// <summary>
        ///  Add Report Item Data
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="collectionEvent"></param>
        /// <param name="eventData"></param>
        /// <param name="dataId"></param>
        /// <param name="objDataId"></param>
        private static void AddReportItem(string moduleName, CollectionEvent collectionEvent, 
            Item eventData, Dictionary<string, string> dataId, Dictionary<string, object> objDataId)
        {
            // vids and vidValues are parallel lists. Every branch below adds exactly one id and
            // one value, so index i in one matches index i in the other.
            List<int> vids = new List<int>();
            List<Item> vidValues = new List<Item>();

            //Get All Report Item
            for (int i = 0; i < collectionEvent.Reports.Count; i++)
            {
                var reportId = collectionEvent.Reports[i];
                // A report id that cannot be resolved is skipped and contributes no pairs.
                var reportData = SecsGemDataUtil.GetReportById(moduleName, reportId);
                if (reportData != null)
                {
                    for (int j = 0; j < reportData.Variables.Count; j++)
                    {
                        var segment = reportData.Variables[j];
                        if (segment.VariableType == ReportVariableType.Status)
                        {
                            // A status variable with no current value still gets an empty item of
                            // its type, so its id is never sent without a value.
                            var varData = SecsGemDataUtil.GetStatusVariableById(moduleName, segment.Id);
                            if (varData != null)
                            {
                                vids.Add(varData.Id);
                                if (varData.Value != null)
                                {
                                    vidValues.Add(varData.Value);
                                }
                                else
                                {
                                    vidValues.Add(ItemUtil.GetEmptyItem(varData.ValueType, SecsGemDataUtil.GetEncoding(moduleName)));
                                }
                            }
                        }
                        else
                        {
                            var varData = SecsGemDataUtil.GetDataVariableById(moduleName, segment.Id);
                            //处理动态SVID
                            if (varData != null)
                            {
                                if (dataId != null && dataId.ContainsKey(varData.LogicalName))
                                {
                                    // This writes the supplied value into the data variable object
                                    // returned by the lookup. If both dictionaries hold the
                                    // logical name, the objDvid value assigned next replaces this
                                    // one.
                                    varData.Value = ItemUtil.GetItem(varData.ValueType, dataId[varData.LogicalName], SecsGemDataUtil.GetEncoding(moduleName));
                                }
                                if (objDataId != null && objDataId.ContainsKey(varData.LogicalName))
                                {
                                    varData.Value = ItemUtil.GetItem(varData.ValueType, objDataId[varData.LogicalName], SecsGemDataUtil.GetEncoding(moduleName));
                                }
                                // When a dictionary is given but none holds this name, the
                                // variable is sent empty.
                                if ((dataId != null || objDataId != null) && dataId?.ContainsKey(varData.LogicalName) != true
                                    && objDataId?.ContainsKey(varData.LogicalName) != true)
                                {
                                    vids.Add(varData.Id);
                                    vidValues.Add(ItemUtil.GetEmptyItem(varData.ValueType, SecsGemDataUtil.GetEncoding(moduleName)));
                                }
                                else
                                {
                                    // This branch is reached when neither dictionary is given, or
                                    // when a given dictionary holds the name. It sends the
                                    // current value, or an empty item if there is none.
                                    vids.Add(varData.Id);
                                    if (varData.Value != null)
                                    {
                                        vidValues.Add(varData.Value);
                                    }
                                    else
                                    {
                                        vidValues.Add(ItemUtil.GetEmptyItem(varData.ValueType, SecsGemDataUtil.GetEncoding(moduleName)));
                                    }
                                }
                            }

                        }
                    }
                }
            }
            
            // Each pair is wrapped in its own two-element list and appended to the given list.
            for (int i = 0; i < vids.Count; i++)
            {
                var varSegment = new ListItem();
                Item vidData = new IntItem(vids[i]);
                varSegment.AddItem(vidData);
                varSegment.AddItem(vidValues[i]);
                eventData.AddItem(varSegment);
            }
        }


        /// <summary>
        /// Create S16F6 Reply Message ,Process job command reply
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="projobId"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F5ReplyMessage(string moduleName, SecsMessageHeader sender,
            string projobId, bool result, string reason)
        {
            // A single id is wrapped in a list so that it goes through the shared reply builder.
            List<string> transportJobIds = new List<string>() { projobId };
            return CreateReply(moduleName, sender, result, transportJobIds, reason);
        }

        /// <summary>
        /// Create S16F12 Reply Message ,Process job create reply
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="projobId"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F11ReplyMessage(string moduleName, SecsMessageHeader sender,
            string projobId, bool result, string reason)
        {
            List<string> transportJobIds = new List<string>() { projobId };
            return CreateReply(moduleName, sender, result, transportJobIds, reason);
        }


        /// <summary>
        /// Create 16F16 Reply Message ,Multiple process job create reply
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="projobIds"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F15ReplyMessage(string moduleName, SecsMessageHeader sender,
            List<string> projobIds, bool result, string reason)
        {
            return CreateReply(moduleName, sender, result, projobIds, reason);
        }

        /// <summary>
        /// Create S16F18 Reply Message ,Process job dequeue reply
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="result"></param>
        /// <param name="jobids"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F17ReplyMessage(string moduleName, SecsMessageHeader sender,
            bool result, List<string> jobids, string reason)
        {
            return CreateReply(moduleName, sender, result, jobids, reason);
        }

        /// <summary>
        /// Create reply message for multioplr job control event
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="result"></param>
        /// <param name="jobids"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        private static SecsMessage CreateReply(string moduleName, SecsMessageHeader sender,
            bool result, List<string> jobids, string reason)
        {
            // The reply header is derived from the sender's header, so the reply pairs with the
            // host's request.
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(sender);

            var replyData = new ListItem();
            var transportJobIdCount = jobids.Count;
            // The S16F6 and S16F12 replies carry their one id as a bare ASCII item. The S16F16 and
            // S16F18 replies carry a list of ids, also of one id or none.
            if (transportJobIdCount == 1 && (sender.Function == 5 || sender.Function == 11))
            {
                //Trasnport job id  count is 1,transport id just one item
                var projobid = new StringItem(DataFormat.ASCII, jobids[0], SecsGemDataUtil.GetEncoding(moduleName));
                replyData.AddItem(projobid);
            }
            else
            {
                //Trasnport job id  count is more than 1, need transport id add to list item
                var projobidList = new ListItem();
                for (int i = 0; i < jobids.Count; i++)
                {
                    var projobid = new StringItem(DataFormat.ASCII, jobids[i], SecsGemDataUtil.GetEncoding(moduleName));
                    projobidList.AddItem(projobid);
                }
                replyData.AddItem(projobidList);
            }

            // The acknowledge status always follows the id element as the second body element.
            var acknowledgeItem = SecsMessageFactory.CreateS16Acknowledge(moduleName, result, reason);
            replyData.AddItem(acknowledgeItem);

            return new SecsMessage(header, replyData);
        }

        /// <summary>
        /// Create S16F20 Reply Message ,Process job list reply
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="sender"></param>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F19ReplyMessage(string moduleName, SecsMessageHeader sender,
            List<E40ProcessJob> jobs)
        {
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(sender);

            Item jobsinfoList = new ListItem();
            for (int i = 0; i < jobs.Count; i++)
            {
                var job = jobs[i];
                Item jobInfo = new ListItem();
                StringItem idData = new StringItem(DataFormat.ASCII, job.ObjId, SecsGemDataUtil.GetEncoding(moduleName));
                jobInfo.AddItem(idData);

                // The job state is narrowed to sbyte, so the enum values must fit in the range
                // -128..127.
                SbyteItem stateData = new SbyteItem((sbyte)job.ProcessJobState);
                jobInfo.AddItem(stateData);

                jobsinfoList.AddItem(jobInfo);
            }

            // An empty jobs list produces an empty list item.
            return new SecsMessage(header, jobsinfoList);
        }

        /// <summary>
        /// Create S16F22 Reply Message ,Process job space reply
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static SecsMessage CreateS16F21ReplyMessage(SecsMessageHeader sender, ushort count)
        {
            var header = Singleton<SecsMessageHeaderBuilder>.Instance.BuilderReplyHeader(sender);

            // The available job space is sent as an unsigned 2-byte item, in the range 0..65535.
            Item result = new UShortItem(count);
            return new SecsMessage(header, result);
        }
    }
}
