/*
 * Keeps the links between host-side E94 control jobs, the inner control jobs that carry them out
 * and the carriers assigned to those inner jobs, along with each inner job's latest state. Three
 * concurrent dictionaries hold these links: E94 id to a list of inner ids, carrier id to one inner
 * id, and inner id to its state. Lookups by value scan a snapshot of the keys and return the first
 * match or an empty string. Completion of an E94 job is judged from the stored inner states, and
 * removing an E94 job clears its inner jobs from all three dictionaries.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.Util;
using MECF.Framework.Common.Jobs;

namespace SecsGem.Core.Application.E94
{
    public class E94CarrierControlJobManager : Singleton<E94CarrierControlJobManager>
    {
        private ConcurrentDictionary<string, List<string>> _E94CJAndInnerCJPair =
            new ConcurrentDictionary<string, List<string>>();

        private ConcurrentDictionary<string, string> _CarrierIdAndCJPair = new ConcurrentDictionary<string, string>();

        private ConcurrentDictionary<string, EnumControlJobState> _CJStateCollection =
            new ConcurrentDictionary<string, EnumControlJobState>();


        /// <summary>
        /// Adding an inner id that is already in the list does nothing, so each list holds each
        /// inner id at most once.
        /// </summary>
        public void AssociateE94CJWithInnerCJ(string e94ControlJObId, string innerControlJobId)
        {
            if (_E94CJAndInnerCJPair.ContainsKey(e94ControlJObId))
            {
                var list = _E94CJAndInnerCJPair[e94ControlJObId];
                if (!list.Contains(innerControlJobId))
                {
                    list.Add(innerControlJobId);
                }
            }
            else
            {
                List<string> list = new List<string>();
                list.Add(innerControlJobId);
                // If another thread added this key since the check, the job joins that list.
                if (!_E94CJAndInnerCJPair.TryAdd(e94ControlJObId, list))
                    AssociateE94CJWithInnerCJ(e94ControlJObId, innerControlJobId);
            }
        }

        public string GetE94CJByInnerCJ(string innerControlJobId)
        {
            var lst = _E94CJAndInnerCJPair.Keys.ToList();
            for (int i = 0; i < lst.Count; i++)
            {
                var lst2 = _E94CJAndInnerCJPair[lst[i]];
                if (lst2.Contains(innerControlJobId))
                {
                    return lst[i];
                }
            }

            return "";
        }

        public string GetInnerCJByCarrierId(string carrierId)
        {
            if (_CarrierIdAndCJPair.ContainsKey(carrierId))
            {
                return _CarrierIdAndCJPair[carrierId];
            }

            return "";
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so changes the caller makes show in
        /// later lookups. An unknown id gives null rather than an empty list.
        /// </summary>
        public List<string> GetInnerCJListByE94CJ(string e94CJId)
        {
            if (_E94CJAndInnerCJPair.ContainsKey(e94CJId))
            {
                return _E94CJAndInnerCJPair[e94CJId];
            }

            return null;
        }

        /// <summary>
        /// For each inner job of the E94 job, its state entry and every carrier mapped to it are
        /// removed before the E94 entry itself. For example, if job A links inner jobs X and Y and
        /// carriers C1 and C2 map to X, removing A drops the states of X and Y, both carriers, and
        /// A.
        /// </summary>
        public void RemoveE94ControlJob(string e94CJId)
        {
            if (_E94CJAndInnerCJPair.ContainsKey(e94CJId))
            {
                List<string> removeCJId = _E94CJAndInnerCJPair[e94CJId];
                for (int i = 0; i < removeCJId.Count; i++)
                {
                    EnumControlJobState state;
                    _CJStateCollection.TryRemove(removeCJId[i], out state);
                    var lst = _CarrierIdAndCJPair.Keys.ToList();
                    foreach (var key in lst)
                    {
                        if (_CarrierIdAndCJPair[key] == removeCJId[i])
                        {
                            string tempcjid;
                            _CarrierIdAndCJPair.TryRemove(key, out tempcjid);
                        }
                    }
                }

                List<string> removesE94CJId;
                _E94CJAndInnerCJPair.TryRemove(e94CJId, out removesE94CJId);
            }
        }

        public void UpdateInnerCJState(string innerCJId, EnumControlJobState state)
        {
            _CJStateCollection[innerCJId] = state;
        }

        /// <summary>
        /// True only when the E94 job is known and every inner job has a recorded state equal to
        /// Completed; an inner job with no state yet makes it false. A known E94 job with an empty
        /// list gives true, since the loop never runs.
        /// </summary>
        public bool CheckE94ControlJobComplete(string e94CJId)
        {
            if (_E94CJAndInnerCJPair.ContainsKey(e94CJId))
            {
                var lst = _E94CJAndInnerCJPair[e94CJId];
                foreach (var item in lst)
                {
                    if (_CJStateCollection.ContainsKey(item))
                    {
                        if (_CJStateCollection[item] != EnumControlJobState.Completed)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public void AssociateCarrierInnerCJ(string carrierId, string innerCJId)
        {
            // A carrier maps to one inner job at a time; a later call replaces the earlier link.
            _CarrierIdAndCJPair[carrierId] = innerCJId;
        }

        public string GetCarrierIdByInnerCJ(string innerCJId)
        {
            var lst = _CarrierIdAndCJPair.Keys.ToList();
            foreach (var item in lst)
            {
                if (_CarrierIdAndCJPair[item] == innerCJId)
                {
                    return item;
                }
            }

            return "";
        }
    }
}
