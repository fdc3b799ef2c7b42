/*
 * Keeps the known carriers in a thread-safe map keyed by carrier id and offers lookup, add, remove
 * and field updates on them. The three id, slot map and access updates create a carrier on demand,
 * with a location of "LP" plus the port number, while the process state update changes only
 * carriers that already exist.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E87.EnumData;
using SecsGem.Core.Application.E87.Model;
using System.Collections.Concurrent;

namespace SecsGem.Core.Application.E87
{
    public class E87CarrierManager : Singleton<E87CarrierManager>
    {
        /// <summary>
        /// Keys are carrier ids; a null id throws ArgumentNullException from the dictionary calls.
        /// </summary>
        private ConcurrentDictionary<string, E87Carrier> db = new ConcurrentDictionary<string, E87Carrier>();

        /// <summary>
        /// A carrier whose id is already present is ignored, so the first one stored is kept and
        /// its fields are not replaced.
        /// </summary>
        public void AddCarrier(E87Carrier carrier)
        {
            if (!IsCarrierRegistered(carrier.ObjectId))
            {
                db.TryAdd(carrier.ObjectId, carrier);
            }
        }

        public E87Carrier GetCarrier(string carrierId)
        {
            // One read, so an entry removed by another thread gives null rather than a throw.
            if (db.TryGetValue(carrierId, out E87Carrier carrier))
            {
                return carrier;
            }
            return null;
        }

        public void Remove(string carrierId)
        {
            if (IsCarrierRegistered(carrierId))
            {
                db.TryRemove(carrierId, out E87Carrier carrier);
            }
        }

        public bool IsCarrierRegistered(string carrierId)
        {
            return db.ContainsKey(carrierId);
        }

        /// <summary>
        /// An existing carrier is returned unchanged, so LocationId is set only when the carrier is
        /// new; for example, lpId 2 gives "LP2".
        /// </summary>
        public E87Carrier CreateCarrier(string carrierId, int lpId)
        {
            return db.GetOrAdd(carrierId, id => new E87Carrier() { ObjectId = id, LocationId = string.Format("LP{0}", lpId) });
        }

        public void UpdateCarrierIdStatus(string carrierId, int lpId, int carrierIdStatus)
        {
            E87Carrier carrier = GetCarrier(carrierId);
            if (carrier == null)
            {
                carrier = CreateCarrier(carrierId, lpId);
            }
            // The status integer is cast without a range check.
            carrier.CarrierIdStatus = (CarrierIdStatus)carrierIdStatus;
        }

        public void UpdateCarrierSlotMap(string carrierId, int lpId, int carrierSlotMapStatus)
        {
            E87Carrier carrier = GetCarrier(carrierId);
            if (carrier == null)
            {
                carrier = CreateCarrier(carrierId, lpId);
            }
            carrier.SlotMapStatus = (SlotMapStatus)carrierSlotMapStatus;
        }

        public void UpdateAccess(string carrierId, int lpId, int accessStatus)
        {
            E87Carrier carrier = GetCarrier(carrierId);
            if (carrier == null)
            {
                carrier = CreateCarrier(carrierId, lpId);
            }
            carrier.CarrierAccessingStatus = (CarrierAccessingStatus)accessStatus;
        }

        /// <summary>
        /// Unlike the other updates, an unknown carrier id is ignored rather than created.
        /// </summary>
        public void UpdateProcessState(string carrierId, int processState)
        {
            E87Carrier carrier = GetCarrier(carrierId);
            if (carrier != null)
            {
                carrier.ProcessState = (E87ProcessState)processState;
            }
        }
    }
}
