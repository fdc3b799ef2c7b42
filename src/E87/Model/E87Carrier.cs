/*
 * Holds the data for one E87 carrier: its identity, status values, slot and content maps, and
 * counts. New instances start with type "carrier", capacity 25, ID not read, not accessed and slot
 * map not read. IsInit tells whether the map data has been filled in, and Clone copies that map
 * data over from another carrier.
 */
using SecsGem.Core.Application.E87.EnumData;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87.Model
{
    public class E87Carrier
    {
        private string _objectType = "carrier";
        public string ObjectType
        {
            get => _objectType;
            set => _objectType = value;
        }

        private string _carrierId;
        public string ObjectId
        {
            get => _carrierId;
            set => _carrierId = value;
        }

        private uint _capacity = 25;
        public uint Capacity
        {
            get => _capacity;
            set => _capacity = value;
        }

        private CarrierIdStatus _carrierIdStatus = CarrierIdStatus.IdNotRead;
        public CarrierIdStatus CarrierIdStatus
        {
            get => _carrierIdStatus;
            set => _carrierIdStatus = value;
        }

        private CarrierAccessingStatus _carrierAccessingStatus = CarrierAccessingStatus.NotAccessed;

        public CarrierAccessingStatus CarrierAccessingStatus
        {
            get => _carrierAccessingStatus;
            set => _carrierAccessingStatus = value;
        }

        private SlotMapStatus _slotMapStatus = SlotMapStatus.NotRead;
        public SlotMapStatus SlotMapStatus
        {
            get => _slotMapStatus;
            set => _slotMapStatus = value;
        }

        private string _locationId;
        public string LocationId
        {
            get => _locationId;
            set => _locationId = value;
        }

        /// <summary>
        /// Checked by IsInit, which treats zero as not yet filled in.
        /// </summary>
        private uint _substrateCount;
        public uint SubstrateCount
        {
            get => _substrateCount;
            set => _substrateCount = value;
        }

        private string _usage;
        public string Usage
        {
            get => _usage;
            set => _usage = value;
        }

        private List<SlotSubstrateStatus> _slotMap;
        public List<SlotSubstrateStatus> SlotMap
        {
            get => _slotMap;
            set => _slotMap = value;
        }

        private List<E87CarrierContentMap> _contentMap;
        public List<E87CarrierContentMap> ContentMap
        {
            get => _contentMap;
            set => _contentMap = value;
        }

        private E87ProcessState _processState;
        public E87ProcessState ProcessState
        {
            get => _processState;
            set => _processState = value;
        }

        /// <summary>
        /// True only when SlotMap and ContentMap both have entries and Capacity and SubstrateCount
        /// are nonzero. A new carrier returns false because SlotMap starts null. A carrier with
        /// both maps filled and Capacity 25, but SubstrateCount 0, still returns false.
        /// </summary>
        public bool IsInit
        {
            get
            {
                if (SlotMap == null || SlotMap.Count == 0)
                {
                    return false;
                }
                else if (ContentMap == null || ContentMap.Count == 0)
                {
                    return false;
                }
                else if (Capacity == 0)
                {
                    return false;
                }
                else if (SubstrateCount == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Copies only the map data from carrier into this object. Identity, statuses, location,
        /// usage and process state keep their current values. The two lists are assigned by
        /// reference, so later changes to them show in both carriers.
        /// </summary>
        public void Clone(E87Carrier carrier)
        {
            Capacity = carrier.Capacity;
            SlotMap = carrier.SlotMap;
            ContentMap = carrier.ContentMap;
            SubstrateCount = carrier.SubstrateCount;
        }
    }

    /// <summary>
    /// One content entry, pairing a lot ID with a substrate ID.
    /// </summary>
    public class E87CarrierContentMap
    {
        private string _lotId;
        public string LotId
        {
            get => _lotId;
            set => _lotId = value;
        }

        private string _substrateId;
        public string SubstrateId
        {
            get => _substrateId;
            set => _substrateId = value;
        }
    }
}
