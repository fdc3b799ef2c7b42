/*
 * Tests send host S3 and S14 primaries through TestHost and play port 1's device through the
 * E87LoadPort callbacks. They then check the replies, the E87CarrierManager records, port 1's
 * polled LP1 values and the EV notifications gathered by this instance. Because the callbacks post
 * their changes, every step waits with Until for the combined transfer, carrier id, slot map and
 * access states the next step needs, and a timeout reports those states. Ready starts each port
 * test and Clear resets the shared port by playing the device to an empty port and dropping the
 * named carrier records, since the port, managers and device are singletons.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.Jobs;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E94;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SecsGem.Core.Application.Tests
{
    /// <summary>
    /// E87 carriers and load ports through the application: host S3 and S14F1 messages in, the
    /// runtime's load-port callbacks on port 1, and the replies, EV notifications, carrier records
    /// and port DATA they give. Each test leaves port 1 empty, idle and ready to load.
    /// </summary>
    public class E87Tests : IDisposable
    {
        /// <summary>
        /// Holds every notification raised since this instance was made; xUnit makes a new instance
        /// per test, so a test only sees notifications raised after it started.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> _events = new List<KeyValuePair<string, object>>();

        public E87Tests()
        {
            // Subscribed per instance and removed in Dispose, so finished tests stop collecting.
            EV.Notified += OnNotified;
        }

        public void Dispose()
        {
            EV.Notified -= OnNotified;
        }

        [Fact]
        public void CarrierActionsBindNotifyProceedAndCancel()
        {
            Ready();
            var device = LoadPort.GetLoadPort("LP1");
            try
            {
                // A notified carrier read at the port waits for the host, whose proceed verifies the id.
                AssertAck(Action("CarrierNotification", "C15H", Content(3, 1)));
                Port.CarrierArrive();
                // Before any read, the unbound port has no carrier record, so the id, slot and
                // access values are all empty.
                Until("TransferBlocked", "", "", "");
                Port.CarrierIDReadSuccess("C15H");
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                // The notification carries 1 for the WaitingForHost state the poll shows.
                Assert.True(Notified("CarrierIdStatus", ("PortID", 1), ("CarrierIDStatus", "C15H"), ("CarrierIDStatusAfter", 1)));
                AssertAck(Action("ProceedWithCarrier", "C15H"));
                Until("TransferBlocked", "IdVerificationOk", "NotRead", "NotAccessed");
                // The carrier record holds the same status as the polled port value.
                Assert.Equal(CarrierIdStatus.IdVerificationOk, Carriers.GetCarrier("C15H").CarrierIdStatus);
                // Resets the port mid-test, so the next scenario starts from an empty, ready port.
                Clear("C15H");

                AssertAck(Action("Bind", "C15A", Content(3, 1)));
                // Bind leaves the port ready to load but creates the record at IdNotRead and
                // NotRead, reserves the port and associates the carrier with it.
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                Assert.Equal("True", Data("IsReserved"));
                Assert.Equal("C15A", Port.AssociatedCarrierId);
                AssertAck(Action("CancelBind", "C15A"));
                // CancelBind drops the record and the reservation; only the access value stays
                // NotAccessed.
                Until("ReadyToLoad", "", "", "NotAccessed");
                Assert.Equal("False", Data("IsReserved"));
                Assert.Null(Carriers.GetCarrier("C15A"));

                AssertAck(Action("CarrierNotification", "C15B", Content(3, 1)));
                // CarrierNotification registers C15B with IsInit set, with no port involved.
                Assert.True(Carriers.GetCarrier("C15B").IsInit);
                AssertAck(Action("CancelCarrierNotification", "C15B"));
                Assert.Null(Carriers.GetCarrier("C15B"));

                // A new carrier's slot map read before the host's slot data: the first proceed
                // verifies the id, the second the stored slot map.
                Port.CarrierArrive();
                Until("TransferBlocked", "", "", "NotAccessed");
                Port.CarrierIDReadSuccess("C15C");
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                // No host slot map is stored for C15C yet, so the read 10 waits for the host.
                Port.MappingComplete("C15C", "10");
                Until("TransferBlocked", "WaitingForHost", "WaitingForHost", "NotAccessed");
                // The first proceed carries Content(3, 1), a host map of slot 1 occupied and slot
                // 2 empty, and verifies only the id.
                AssertAck(Action("ProceedWithCarrier", "C15C", Content(3, 1)));
                Until("TransferBlocked", "IdVerificationOk", "WaitingForHost", "NotAccessed");
                // The second proceed has no attributes and checks the stored read 10 against that
                // host map, which agree slot for slot.
                AssertAck(Action("ProceedWithCarrier", "C15C"));
                Until("TransferBlocked", "IdVerificationOk", "VerificationOk", "NotAccessed");
                Assert.Equal(SlotMapStatus.VerificationOk, Carriers.GetCarrier("C15C").SlotMapStatus);

                // Cancelling a loaded, verified carrier asks the device to unload, by port and by id.
                Port.LoadComplete();
                // The device's request log is shared across tests, so the count is taken first and
                // each cancel must add exactly one Unload.
                int unloads = device.Requests.Count(r => r == "Unload");
                AssertAck(Action("CancelCarrierAtPort", ""));
                // Cancelling at the port keeps the statuses as they were and moves the port to
                // ReadyToUnLoad.
                Until("ReadyToUnLoad", "IdVerificationOk", "VerificationOk", "NotAccessed");
                Until(() => device.Requests.Count(r => r == "Unload") == unloads + 1);
                AssertAck(Action("CancelCarrier", "C15C"));
                Until(() => device.Requests.Count(r => r == "Unload") == unloads + 2);

                // Unclamp is refused with CAACK 3 rather than 2.
                AssertAck(Action("Unclamp", "C15C"), 3, "action: Unclamp is not in allow list");
            }
            finally
            {
                // C15H was cleared mid-test, so only the later ids are listed.
                Clear("C15A", "C15B", "C15C");
            }
        }

        [Fact]
        public void CarrierActionsAreRefusedWithTheReason()
        {
            Ready();
            try
            {
                // Refused carrier actions give CAACK 2, with the reason as the error text.
                AssertAck(Action("CancelCarrierAtPort", ""), 2, "LoadPort1 has no carrier cancle failed");
                AssertAck(Action("Bind", "C15D", Content(3, 1)));
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                // Port 1 is bound to C15D, so a second bind and a proceed for another carrier are
                // both refused.
                AssertAck(Action("Bind", "C15E"), 2, "LoadPort1 is associated");
                AssertAck(Action("ProceedWithCarrier", "C15E"), 2, "LoadPort 1 has associated C15D,can not proceedWithCarrier C15E");
                // With Command.Auto off, a valid proceed fails with the not-auto text; it is set
                // back at once and again in finally.
                TestHost.Command.Auto = false;
                AssertAck(Action("ProceedWithCarrier", "C15D"), 2, SECSGEMCORE_CONSTANT.EQUIPMENT_NOT_AUTO_STATUS);
                TestHost.Command.Auto = true;

                Port.CarrierArrive();
                // Unlike an unbound port, which shows no id status after an arrival, the bound
                // port keeps IdNotRead.
                Until("TransferBlocked", "IdNotRead", "NotRead", "NotAccessed");
                Port.CarrierIDReadSuccess("C15D");
                // Reading the bound id verifies it without waiting for the host.
                Until("TransferBlocked", "IdVerificationOk", "NotRead", "NotAccessed");
                // A bind cannot be cancelled once its carrier is on the port.
                AssertAck(Action("CancelBind", "C15D"), 2, "LoadPort1 has carrier,cancel bind failed!");

                // CarrierNotification needs attributes: none is refused, Content(3) registers the
                // carrier, and a repeat is refused.
                AssertAck(Action("CarrierNotification", "C15F"), 2, "carrier command parameter shortage");
                AssertAck(Action("CarrierNotification", "C15F", Content(3)));
                AssertAck(Action("CarrierNotification", "C15F", Content(3)), 2, "carrier has been registerd yet");
                // Cancelling C15F, and cancelling the notification of the never-notified C15G, are
                // both refused with no exist.
                AssertAck(Action("CancelCarrier", "C15F"), 2, "carrier:[C15F] no exist");
                AssertAck(Action("CancelCarrierNotification", "C15G"), 2, "carrier:[C15G] no exist");
            }
            finally
            {
                // Reset again in case an assert failed while Auto was off.
                TestHost.Command.Auto = true;
                Clear("C15D", "C15E", "C15F");
            }
        }

        [Fact]
        public void PortActionsAccessModeAndCarrierTags()
        {
            Ready();
            var device = LoadPort.GetLoadPort("LP1");
            try
            {
                // Service 0 takes port 1 out of service, which empties its polled carrier values,
                // and the stored ServiceMode setting reads 0.
                AssertAck(Service(0));
                Until("OutOfService", "", "", "");
                Assert.True(Notified("LoadPortTransferStateChanged", ("PortID", 1), ("PortTransferState", 0)));
                Assert.Equal(0, SC.GetValue<int>("E87LoadportTransferStateMachineLP1_ServiceMode"));
                // Out of service, Bind is refused with CAACK 2 and ReserveAtPort with 5, both with
                // the same text.
                AssertAck(Action("Bind", "C16A"), 2, "LoadPort1 is out of service");
                AssertAck(PortAction("ReserveAtPort"), 5, "LoadPort1 is out of service");
                AssertAck(Service(1));
                Until("ReadyToLoad", "", "", "");
                // In service again, the stored setting reads 5, not the 1 the host sent.
                Assert.Equal(5, SC.GetValue<int>("E87LoadportTransferStateMachineLP1_ServiceMode"));

                // ReserveAtPort and its cancel toggle the LP1 IsReserved value.
                AssertAck(PortAction("ReserveAtPort"));
                Assert.Equal("True", Data("IsReserved"));
                AssertAck(PortAction("CancelReserveAtPort"));
                Assert.Equal("False", Data("IsReserved"));

                // S3F27 asks for Auto on ports 1 and 9: only port 9 is reported, with code 48, and
                // port 1 stays Auto.
                var reply = Send(27, new ByteItem((byte)LoadPortAccessMode.Auto), new ListItem(new ByteItem(1), new ByteItem(9)));
                AssertAccessErrors(reply, "9 48 LoadPort 9 no exist");
                Assert.Equal(LoadPortAccessMode.Auto, Port.AccessMode);
                // With LP_PARAM_AUTOONLY false, the switch to Manual is refused with code 49 and
                // the mode stays Auto; with it true, the switch succeeds.
                SC.SetItemValue(LoadPortDefine.LP_PARAM_AUTOONLY, false);
                reply = Send(27, new ByteItem((byte)LoadPortAccessMode.Manual), new ListItem(new ByteItem(1)));
                AssertAccessErrors(reply, "1 49 LP1can not change access,config value auto is false");
                Assert.Equal(LoadPortAccessMode.Auto, Port.AccessMode);
                SC.SetItemValue(LoadPortDefine.LP_PARAM_AUTOONLY, true);
                AssertAccessErrors(Send(27, new ByteItem((byte)LoadPortAccessMode.Manual), new ListItem(new ByteItem(1))));
                Assert.Equal(LoadPortAccessMode.Manual, Port.AccessMode);

                // The device's tag feeds S3F29: the reply's first item is the tag and its second
                // the acknowledge.
                device.CarrierTag = "TAG16";
                reply = Send(29, TestHost.A("LP1"), TestHost.A("C16A"), TestHost.A("00"), new UIntItem(5));
                Assert.Equal("TAG16", reply.Data[0].GetString());
                AssertAck(reply.Data[1]);
                // S3F31 adds the new tag as its fifth item and writes it to the device.
                AssertAck(Send(31, TestHost.A("LP1"), TestHost.A("C16A"), TestHost.A("00"), new UIntItem(5), TestHost.A("NEW16")));
                Assert.Equal("NEW16", device.CarrierTag);
                // An unknown location gives CAACK 2 on a write and 5 on a read, with the same
                // text.
                AssertAck(Send(31, TestHost.A("LP9"), TestHost.A("C16A"), TestHost.A("00"), new UIntItem(5), TestHost.A("X")), 2, "LP9ID no exist");
                AssertAck(Send(29, TestHost.A("LP9"), TestHost.A("C16A"), TestHost.A("00"), new UIntItem(5)).Data[1], 5, "LP9ID no exist");
                device.CarrierTag = "";
                // An empty device tag is refused as not read.
                AssertAck(Send(29, TestHost.A("LP1"), TestHost.A("C16A"), TestHost.A("00"), new UIntItem(5)).Data[1], 2, "LP1 no carrier tag read");
            }
            finally
            {
                // Set back even if an assert failed, so later tests see the setting true again.
                SC.SetItemValue(LoadPortDefine.LP_PARAM_AUTOONLY, true);
                Clear("C16A");
            }
        }

        [Fact]
        public void PortActionsAreRefusedWithTheReason()
        {
            Ready();
            try
            {
                // Service in on a port already ready to load is refused with CAACK 5, as are the
                // malformed ChangeServiceStatus calls.
                AssertAck(Service(1), 5, "LP1 state:READY_TO_LOAD is not allow ServiceIn");
                AssertAck(PortAction("ChangeServiceStatus"), 5, "Can not find ServiceStatus");
                // ServiceStatus must be a number; the text in is refused.
                AssertAck(PortAction("ChangeServiceStatus", new ListItem(TestHost.A("ServiceStatus"), TestHost.A("in"))), 5, "ServiceStatus:[in] is invalid");
                // An unknown port action gives CAACK 1 with StringUtil.None as the text.
                AssertAck(PortAction("Reserve"), 1, StringUtil.None);

                Port.CarrierArrive();
                Port.CarrierIDReadSuccess("C16B");
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                Port.LoadStart();
                // LoadStart moves the access state to InAccess.
                Until("TransferBlocked", "WaitingForHost", "NotRead", "InAccess");
                // With a carrier placed, reservation is refused; in InAccess an access mode change
                // is refused too, with code 49.
                AssertAck(PortAction("ReserveAtPort"), 5, "PTR is placement on 1, Reserve failed");
                AssertAccessErrors(Send(27, new ByteItem((byte)LoadPortAccessMode.Auto), new ListItem(new ByteItem(1))), "1 49 LP1loadport is InAccess status,can not change access model ");
            }
            finally
            {
                Clear("C16B");
            }
        }

        [Fact]
        public void CallbacksVerifyABoundCarrierAndUpdateItsJobs()
        {
            Ready();
            // Control-job links live in a singleton, so finally removes CJ17A.
            var links = Singleton<E94CarrierControlJobManager>.Instance;
            try
            {
                // Host slot map for slots 1, 2 and 3: occupied, empty, occupied.
                AssertAck(Action("Bind", "C17A", Content(3, 1, 3)));
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                // PJ17A uses slots 1 and 3, and PJ17B slot 2, the empty one.
                CreateJob("PJ17A", "C17A", 1, 3);
                CreateJob("PJ17B", "C17A", 2);
                // These links tie CJ17A to C17A; the UpdateControlJobModule CJ17A LP1 call is
                // checked below.
                links.AssociateE94CJWithInnerCJ("CJ17A", "CJ17A");
                links.AssociateCarrierInnerCJ("C17A", "CJ17A");

                Port.CarrierArrive();
                Until("TransferBlocked", "IdNotRead", "NotRead", "NotAccessed");
                // Arrival of the bound carrier drops the port's reservation.
                Assert.Equal("False", Data("IsReserved"));
                // PortTransferState 3 is sent for the TransferBlocked state.
                Assert.True(Notified("LoadPortTransferStateChanged", ("PortID", 1), ("PortTransferState", 3)));
                Port.CarrierIDReadSuccess("C17A");
                Until("TransferBlocked", "IdVerificationOk", "NotRead", "NotAccessed");
                // The read matches the bind, so the id is verified at once and the notification
                // carries 2, against 1 when it waits for the host.
                Assert.True(Notified("CarrierIdStatus", ("PortID", 1), ("CarrierIDStatus", "C17A"), ("CarrierIDStatusAfter", 2)));
                Assert.Equal(CarrierIdStatus.IdVerificationOk, Carriers.GetCarrier("C17A").CarrierIdStatus);

                // Slot 2 is empty, so only the job on slots 1 and 3 gets the port's slots.
                Port.MappingComplete("C17A", "101");
                Until("TransferBlocked", "IdVerificationOk", "VerificationOk", "NotAccessed");
                Assert.True(Notified("SlotMapVerificationOk", ("PortID", 1), ("CarrierID", "C17A"), ("SlotMapStatus", 2)));
                Assert.Equal(SlotMapStatus.VerificationOk, Carriers.GetCarrier("C17A").SlotMapStatus);
                // The handler's calls show a job's slots joined with commas, e.g. 1,3, and the
                // control job's module set to LP1.
                var calls = Calls();
                Assert.Contains("UpdateProcessJobCarrierSlot PJ17A LP1 1,3", calls);
                Assert.DoesNotContain(calls, c => c.StartsWith("UpdateProcessJobCarrierSlot PJ17B"));
                Assert.Contains("UpdateControlJobModule CJ17A LP1", calls);

                Port.LoadStart();
                Until("TransferBlocked", "IdVerificationOk", "VerificationOk", "InAccess");
                Assert.Equal(CarrierAccessingStatus.InAccess, Carriers.GetCarrier("C17A").CarrierAccessingStatus);
                // LoadComplete then UnloadComplete end at ReadyToUnLoad with access back at
                // NotAccessed, and PortTransferState 2 is sent, also with the carrier id.
                Port.LoadComplete();
                Port.UnloadComplete();
                Until("ReadyToUnLoad", "IdVerificationOk", "VerificationOk", "NotAccessed");
                Assert.True(Notified("LoadPortTransferStateChanged", ("PortID", 1), ("PortTransferState", 2)));
                Assert.True(Notified("LoadPortDataChanged", ("PortID", 1), ("PortTransferState", 2), ("PortCarrierID", "C17A")));

                // Removal drops the record and the association, leaving the port empty.
                Port.CarrerRemove("C17A");
                Until("ReadyToLoad", "", "", "");
                Assert.Null(Carriers.GetCarrier("C17A"));
                Assert.Equal("", Port.AssociatedCarrierId);
            }
            finally
            {
                // Completing the jobs removes them from the shared E40 queue.
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "PJ17A", EnumProcessJobState.PROCESS_COMPLETE);
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "PJ17B", EnumProcessJobState.PROCESS_COMPLETE);
                links.RemoveE94ControlJob("CJ17A");
                Clear("C17A");
            }
        }

        [Fact]
        public void IdReadOfAnotherCarrierOrNoneWaitsForHost()
        {
            Ready();
            try
            {
                AssertAck(Action("Bind", "C17B", Content(3)));
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                Port.CarrierArrive();
                // The read id differs from the bound C17B, so the port waits for the host, a
                // record for C17C is made and the port is associated with C17C instead.
                Port.CarrierIDReadSuccess("C17C");
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                Assert.True(Notified("CarrierIdStatus", ("PortID", 1), ("CarrierIDStatus", "C17C"), ("CarrierIDStatusAfter", 1)));
                Assert.Equal(CarrierIdStatus.WaitingForHost, Carriers.GetCarrier("C17C").CarrierIdStatus);
                Assert.Equal("C17C", Port.AssociatedCarrierId);
                // Both records are dropped before the next bind.
                Clear("C17B", "C17C");

                // A failed read waits for the host; the host cancels the carrier.
                AssertAck(Action("Bind", "C17D", Content(3)));
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                Port.CarrierArrive();
                Port.CarrierIDReadFail();
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                // Cancelling the unverified carrier marks both id and slot map failed and readies
                // the port to unload; the notification carries slot map status 3.
                AssertAck(Action("CancelCarrier", "C17D"));
                Until("ReadyToUnLoad", "IdVerificationFailed", "VerificationFailed", "NotAccessed");
                Assert.True(Notified("SlotMapCarrierCancel", ("PortID", 1), ("CarrierID", "C17D"), ("SlotMapStatus", 3)));
                Assert.Equal(CarrierIdStatus.IdVerificationFailed, Carriers.GetCarrier("C17D").CarrierIdStatus);
            }
            finally
            {
                Clear("C17B", "C17C", "C17D");
            }
        }

        [Fact]
        public void SlotMapNotMatchingWaitsForTheHostsCorrection()
        {
            Ready();
            var device = LoadPort.GetLoadPort("LP1");
            try
            {
                AssertAck(Action("Bind", "C17E", Content(3, 1)));
                Until("ReadyToLoad", "IdNotRead", "NotRead", "NotAccessed");
                CreateJob("PJ17E", "C17E", 1);
                Port.CarrierArrive();
                Port.CarrierIDReadSuccess("C17E");
                Until("TransferBlocked", "IdVerificationOk", "NotRead", "NotAccessed");
                // Counted before the proceed, since the request log is shared; a proceed after a
                // verified id asks the device to load once.
                int loads = device.Requests.Count(r => r == "Load");
                AssertAck(Action("ProceedWithCarrier", "C17E"));
                Until(() => device.Requests.Count(r => r == "Load") == loads + 1);

                // The read 11 has slot 2 occupied where the host's map has it empty, so the slot
                // map waits for the host and the read is sent as ReasonInfo.
                Port.MappingComplete("C17E", "11");
                Until("TransferBlocked", "IdVerificationOk", "WaitingForHost", "NotAccessed");
                Assert.True(Notified("SlotMapWaitingForHost", ("PortID", 1), ("CarrierID", "C17E"), ("ReasonInfo", "11"), ("SlotMapStatus", 1)));
                Assert.Equal(SlotMapStatus.WaitingForHost, Carriers.GetCarrier("C17E").SlotMapStatus);
                // No slot update reaches the job until the map is verified.
                Assert.DoesNotContain(Calls(), c => c.StartsWith("UpdateProcessJobCarrierSlot PJ17E"));

                // The host's corrected slot map is matched again against the stored read.
                AssertAck(Action("ProceedWithCarrier", "C17E", Content(3, 3)));
                // Content(3, 3) marks both slots occupied, matching 11; PJ17E then gets only its
                // slot 1.
                Until("TransferBlocked", "IdVerificationOk", "VerificationOk", "NotAccessed");
                Assert.Contains("UpdateProcessJobCarrierSlot PJ17E LP1 1", Calls());
            }
            finally
            {
                OP.DoOperation(SecsGemKeys.ProcessJobStateChanged, "PJ17E", EnumProcessJobState.PROCESS_COMPLETE);
                Clear("C17E");
            }
        }

        [Fact]
        public void RemovingALinkLeavesTheLinksOfOtherCarriersAndPorts()
        {
            // No load port is touched: this test uses only the association singleton with ports 7
            // to 9, and no Ready.
            var links = Singleton<E87AssociateManager>.Instance;
            try
            {
                // Port 8 went from C18A to C18B; C18C went from port 7 to port 9.
                links.Associate("C18A", 8);
                links.Associate("C18B", 8);
                // Removing C18A's link leaves port 8 associated with C18B.
                links.RemoveCarrierAssociate("C18A");
                Assert.Equal("C18B", links.LoadportHasAssociatedCarrier(8));
                links.Associate("C18C", 7);
                links.Associate("C18C", 9);
                // Removing port 7's link leaves C18C associated with port 9.
                links.RemoveLoadportAssociateCarrier(7);
                Assert.Equal(9, links.CarrierHasBeenAssociatedLoadPort("C18C"));
            }
            finally
            {
                // C18A and port 7 are already gone, so only the links left on ports 8 and 9 are
                // removed.
                links.RemoveLoadportAssociateCarrier(8);
                links.RemoveLoadportAssociateCarrier(9);
            }
        }

        [Fact]
        public void ObjectAttributesOfACarrierAtThePort()
        {
            Ready();
            try
            {
                Port.CarrierArrive();
                Port.CarrierIDReadSuccess("C12A");
                Until("TransferBlocked", "WaitingForHost", "NotRead", "NotAccessed");
                // Only the id is verified and no mapping is played, so the slot map status reads 0
                // below.
                AssertAck(Action("ProceedWithCarrier", "C12A", Content(3, 1)));
                Until("TransferBlocked", "IdVerificationOk", "NotRead", "NotAccessed");

                // No attribute ids: every attribute, in the SEMI E87 formats.
                var all = GetAttr(new[] { "C12A" }).Data;
                // all[0] is the object list and all[1] the acknowledge; each object entry is the
                // id, then its attribute pairs.
                Assert.Equal("C12A", all[0][0][0].GetString());
                // Without attribute ids, the names come back in lower case; the content map
                // follows Content, W0 for slot 1 and an empty id for empty slot 2.
                Assert.Equal(new[]
                {
                    "carrierid <A \"C12A\">", "capacity <U1 2>", "carrieridstatus <U1 2>", "carrieraccessingstatus <U1 0>",
                    "locationid <A \"LP1\">", "slotmapstatus <U1 0>", "substratecount <U1 1>", "usage <A \"\">",
                    "slotmap <L [2] <U1 3> <U1 1> >", "contentmap <L [2] <L [2] <A \"LOT1\"> <A \"W0\"> > <L [2] <A \"LOT1\"> <A \"\"> > >",
                }, all[0][0][1].DataItems.Select(a => a[0].GetString() + " " + Sml(a[1])));
                // CAACK 0 and an empty error list.
                Assert.Equal("<L [2] <U1 0> <L [0] > >", Sml(all[1]));

                // An unknown carrier stays in the list with no attributes and gives one error.
                Assert.Equal("<L [2] <L [2] <L [2] <A \"C12A\"> <L [2] <L [2] <A \"CarrierID\"> <A \"C12A\"> > <L [2] <A \"Capacity\"> <U1 2> > > > "
                    + "<L [2] <A \"C12X\"> <L [0] > > > <L [2] <U1 1> <L [1] <L [2] <U4 3> <A \"C12X no exist\"> > > > >",
                    Sml(GetAttr(new[] { "C12A", "C12X" }, "CarrierID", "Capacity").Data));

                // An unknown attribute gives one error; the ones found are still sent.
                var unknown = GetAttr(new[] { "C12A" }, "Capacity", "Colour").Data;
                // Colour is left out of the attribute list while Capacity is still sent, and the
                // error has code 4.
                Assert.Equal("<L [1] <L [2] <A \"C12A\"> <L [1] <L [2] <A \"Capacity\"> <U1 2> > > > >", Sml(unknown[0]));
                Assert.Equal("<L [2] <U1 1> <L [1] <L [2] <U4 4> <A \"Colour no exist\"> > > >", Sml(unknown[1]));
                // Object type Substrate is not handled, so Send reports false.
                Assert.False(TestHost.Send(14, 1, new ListItem(TestHost.A(""), TestHost.A("Substrate"), new ListItem(), new ListItem(), new ListItem())));
            }
            finally
            {
                Clear("C12A");
            }
        }

        private static E87LoadPort Port
        {
            // Port 1 is looked up from the manager singleton on each use.
            get { return Singleton<E87LoadPortManager>.Instance.GetLoadPort(1); }
        }

        private static E87CarrierManager Carriers
        {
            get { return Singleton<E87CarrierManager>.Instance; }
        }

        private static string Data(string name)
        {
            // A missing value polls as null, which State joins as an empty field.
            return DATA.Poll("LP1." + name)?.ToString();
        }

        private static void CreateJob(string jobId, string carrierId, params int[] slots)
        {
            // Data[1][0] of the reply is the acknowledge, which must read True.
            Assert.Equal("True", TestHost.CreateProcessJob(jobId, carrierId, slots).Data[1][0].GetValue());
        }

        /// <summary>
        /// Waits for the condition; a timeout fails with port 1's states.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            // State is evaluated after WaitUntil returns, so the failure message shows the states
            // at the timeout.
            Assert.True(TestHost.WaitUntil(condition), State());
        }

        /// <summary>
        /// Waits for port 1's transfer, carrier id, slot map and access states ("" for none). The
        /// callbacks post only what the machines' current states allow, so each step waits for
        /// the states the next one needs.
        /// </summary>
        private static void Until(string transfer, string carrierId, string slotMap, string access)
        {
            // For example, ReadyToLoad with three empty states must read ReadyToLoad/// exactly,
            // empty fields included.
            Until(() => State() == string.Join("/", transfer, carrierId, slotMap, access));
        }

        private static string State()
        {
            return string.Join("/", Data("TransferState"), Data("CarrierIdStatus"), Data("SlotMapStatus"), Data("AccessStatus"));
        }

        private static List<string> Calls()
        {
            // A copy taken under the lock, so the asserts run over a list that cannot change under
            // them.
            lock (TestHost.Command.Calls)
                return TestHost.Command.Calls.ToList();
        }

        /// <summary>
        /// Online remote, port 1 empty and ready to load; a port not ready yet is cleared, which
        /// checks it again.
        /// </summary>
        private static void Ready()
        {
            TestHost.OnlineRemote();
            // Only the four states are compared; a reservation or association on an otherwise
            // ready port does not trigger Clear.
            if (State() != "ReadyToLoad///")
                Clear();
        }

        /// <summary>
        /// Plays the end of a carrier's stay on port 1 (unload, removal), drops the test's carrier
        /// records and the tag, and waits for the empty, idle, in-service port.
        /// </summary>
        private static void Clear(params string[] carrierIds)
        {
            // Out of service, the port is brought back first; the reply is not checked.
            if (Data("TransferState") == "OutOfService")
                Service(1);
            // The same three callbacks are played whatever the port's state, and the machines act
            // on those their states allow; Until then checks the result.
            Port.UnloadComplete();
            Port.CarrierArrive();
            // CarrierId is read before the removal, so it names whatever carrier the port holds.
            Port.CarrerRemove(Port.CarrierId);
            // Records not on the port, such as bound or notified carriers, are removed by id.
            foreach (var carrierId in carrierIds)
                Carriers.Remove(carrierId);
            LoadPort.GetLoadPort("LP1").CarrierTag = "";
            Until("ReadyToLoad", "", "", "");
            // The reservation and association are waited for separately, as the state string holds
            // neither.
            Until(() => Data("IsReserved") == "False" && Port.AssociatedCarrierId == "");
        }

        /// <summary>
        /// S14F1 GetAttr for carriers: OBJSPEC, OBJTYPE E87, the carrier ids, no filter, the
        /// attribute ids; returns the S14F2.
        /// </summary>
        private static SecsMessage GetAttr(string[] carrierIds, params string[] attrIds)
        {
            // An empty attrIds gives an empty attribute list, which the first GetAttr call relies
            // on to get every attribute.
            TestHost.Send(14, 1, new ListItem(TestHost.A(""), TestHost.A("E87"), new ListItem(carrierIds.Select(TestHost.A).ToArray()),
                new ListItem(), new ListItem(attrIds.Select(TestHost.A).ToArray())));
            return HostSide.Expect(14, 2);
        }

        /// <summary>
        /// The item's SML on one line.
        /// </summary>
        private static string Sml(Item item)
        {
            // Each newline and the whitespace around it become one space, e.g. <L [1] then a
            // newline, indent and <U1 0> gives <L [1] <U1 0>.
            return Regex.Replace(item.ToString(), @"\s*\n\s*", " ");
        }

        private static SecsMessage Send(byte function, params Item[] body)
        {
            // The items are wrapped in one list as the S3 body; whether Send reports the message
            // handled is not checked.
            TestHost.Send(3, function, new ListItem(body));
            SecsMessage reply;
            // Waits for S3 function plus one, e.g. 17 gives S3F18, dropping other messages; a null
            // fails the assert.
            do
                reply = TestHost.Receive();
            while (reply != null && (reply.Header.Stream != 3 || reply.Header.Function != function + 1));
            Assert.NotNull(reply);
            return reply;
        }

        /// <summary>
        /// S3F17 on port 1: DATAID, CARRIERACTION, CARRIERSPEC, PTN, carrier attributes.
        /// </summary>
        private static SecsMessage Action(string action, string carrierId, params Item[] attributes)
        {
            // DATAID 1 and PTN 1; an empty carrierId, as for CancelCarrierAtPort, is still sent as
            // an A item.
            return Send(17, new UIntItem(1), TestHost.A(action), TestHost.A(carrierId), new ByteItem(1), new ListItem(attributes));
        }

        /// <summary>
        /// S3F25 on port 1: PORTACTION, PTN, parameters.
        /// </summary>
        private static SecsMessage PortAction(string action, params Item[] parameters)
        {
            return Send(25, TestHost.A(action), new ByteItem(1), new ListItem(parameters));
        }

        private static SecsMessage Service(byte status)
        {
            // The tests send 0 to take the port out of service and 1 to bring it back.
            return PortAction("ChangeServiceStatus", new ListItem(TestHost.A("ServiceStatus"), new ByteItem(status)));
        }

        /// <summary>
        /// The attributes of a carrier with the host's slot map (SEMI E87 slot states, 1 empty,
        /// 3 correctly occupied) and a content entry per slot.
        /// </summary>
        private static Item[] Content(params byte[] slotMap)
        {
            var slots = new ListItem();
            var content = new ListItem();
            foreach (var slot in slotMap)
            {
                slots.AddItem(new ByteItem(slot));
                // content.Count() counts the entries already added, so the id is W plus the slot's
                // 0-based index, e.g. Content(3, 1, 3) gives W0, an empty id, W2.
                content.AddItem(new ListItem(TestHost.A("LOT1"), TestHost.A(slot == 1 ? "" : "W" + content.Count())));
            }
            // Capacity is the slot count and SubstrateCount the number of slots not at 1, e.g.
            // Content(3, 1) gives 2 and 1.
            return new Item[]
            {
                new ListItem(TestHost.A("Capacity"), new ByteItem((byte)slotMap.Length)),
                new ListItem(TestHost.A("SubstrateCount"), new ByteItem((byte)slotMap.Count(s => s != 1))),
                new ListItem(TestHost.A("SlotMap"), slots),
                new ListItem(TestHost.A("ContentMap"), content),
            };
        }

        /// <summary>
        /// CAACK and error list: empty when acknowledged, else one L,2 entry whose text holds the reason.
        /// </summary>
        private static void AssertAck(Item ack, int caack = 0, string reason = null)
        {
            // CAACK defaults to 0; with a reason, only the first error entry's text is checked, by
            // containment.
            Assert.Equal(caack, ack[0].GetBytePropertyValue());
            if (reason == null)
                Assert.Equal(0, ack[1].Count());
            else
                Assert.Contains(reason, ack[1][0][1].GetString());
        }

        private static void AssertAck(SecsMessage reply, int caack = 0, string reason = null)
        {
            AssertAck(reply.Data, caack, reason);
        }

        /// <summary>
        /// S3F28: CAACK 0 with no entries, or 3 with one L,3 entry per port, PTN ERRCODE ERRTEXT.
        /// </summary>
        private static void AssertAccessErrors(SecsMessage reply, params string[] errors)
        {
            // Expected errors mean CAACK 3; each entry's items are joined by spaces, e.g. 9, 48
            // and the text give 9 48 LoadPort 9 no exist.
            Assert.Equal(errors.Length == 0 ? 0 : 3, reply.Data[0].GetBytePropertyValue());
            Assert.Equal(errors, reply.Data[1].DataItems.Select(e => string.Join(" ", e.DataItems.Select(i => i.GetString()))));
        }

        private void OnNotified(string name, object data)
        {
            // Every access to the list locks it, as Notified reads it while notifications keep
            // arriving.
            lock (_events)
                _events.Add(new KeyValuePair<string, object>(name, data));
        }

        /// <summary>
        /// Waits for a notification of that name whose data holds every given key and value.
        /// </summary>
        private bool Notified(string name, params (string Key, object Value)[] values)
        {
            // Polls until a match; values compare with object.Equals on boxed values, so the type
            // must match too, e.g. int 1 does not equal a byte 1.
            return TestHost.WaitUntil(() =>
            {
                // A notification whose data is not a string-to-object dictionary never matches.
                lock (_events)
                    return _events.Any(e => e.Key == name && e.Value is IDictionary<string, object> data
                        && values.All(v => data.TryGetValue(v.Key, out var value) && Equals(value, v.Value)));
            });
        }
    }
}
