using Aitex.Core.Util;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// Keeps a two-way map between load port ids and carrier ids; both dictionaries must be changed
    /// together to stay consistent.
    /// </summary>
    public class E87AssociateManager : Singleton<E87AssociateManager>
    {
        /// <summary>
        /// key:Loadport.Id映射carrier id
        /// </summary>
        private ConcurrentDictionary<int, string> _loadPortToCarrierDict = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// key:CarrierId value:Loadport.Id
        /// </summary>
        private ConcurrentDictionary<string, int> _carrierToPortDict = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Overwrites existing entries but does not clear a carrier's previous port or a port's
        /// previous carrier, so stale reverse entries can remain.
        /// </summary>
        public void Associate(string carrierId, int lpId)
        {
            _loadPortToCarrierDict[lpId] = carrierId;
            _carrierToPortDict[carrierId] = lpId;
        }

        public string LoadportHasAssociatedCarrier(int lpId)
        {
            if (_loadPortToCarrierDict.TryGetValue(lpId, out string carrierId))
            {
                return carrierId;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns 0 when the carrier is not associated, so callers cannot tell this apart from a
        /// real port with id 0.
        /// </summary>
        public int CarrierHasBeenAssociatedLoadPort(string carrierId)
        {
            if (_carrierToPortDict.ContainsKey(carrierId))
            {
                return _carrierToPortDict[carrierId];
            }
            else
            {
                return 0;
            }
        }

        public void RemoveLoadportAssociateCarrier(int lpId)
        {
            string outCarrierId;
            _loadPortToCarrierDict.TryRemove(lpId, out outCarrierId);
            // The reverse entry is removed only if the port actually had a carrier and that
            // carrier is still linked to this port.
            if (!string.IsNullOrEmpty(outCarrierId))
            {
                _carrierToPortDict.TryRemove(new KeyValuePair<string, int>(outCarrierId, lpId));
            }
        }

        /// <summary>
        /// An unknown carrier removes nothing, and the carrier's port is released only while it
        /// still holds this carrier.
        /// </summary>
        public void RemoveCarrierAssociate(string carrierId)
        {
            int outLpId;
            if (_carrierToPortDict.TryRemove(carrierId, out outLpId))
                _loadPortToCarrierDict.TryRemove(new KeyValuePair<int, string>(outLpId, carrierId));
        }
    }
}
