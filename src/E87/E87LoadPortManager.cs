/*
 * Holds one E87LoadPort per installed port, keyed by its 1-based id, and finds them by id or by
 * Name. Initialize must run before any lookup can succeed, and each lookup returns null when
 * nothing matches.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E87.Model;
using System.Collections.Generic;
using System.Linq;

namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// E87模块的管理函数,内部保存多个LoadPort
    /// </summary>
    public class E87LoadPortManager : Singleton<E87LoadPortManager>
    {
        private Dictionary<int, E87LoadPort> _lpCollection = new Dictionary<int, E87LoadPort>();

        public void Initialize(int installedLpCount)
        {
            // Ids run from 1 to installedLpCount. Calling again builds new ports, which subscribe
            // their data again, and replaces entries with the same ids.
            for (int i = 1; i <= installedLpCount; ++i)
            {
                E87LoadPort lp = new E87LoadPort(i);
                _lpCollection[i] = lp;
            }
        }

        public E87LoadPort GetLoadPort(int lpId)
        {
            if (_lpCollection.ContainsKey(lpId))
                return _lpCollection[lpId];

            return null;
        }


        public E87LoadPort GetLoadPortByName(string lpName)
        {
            // Linear scan over a copy of the keys; the first port whose Name matches exactly, case
            // included, is returned.
            List<int> allId = _lpCollection.Keys.ToList();
            for (int i = 0; i < allId.Count; ++i)
            {
                int lpId = allId[i];
                E87LoadPort lp = _lpCollection[allId[i]];
                if (lp != null && lp.Name == lpName)
                {
                    return lp;
                }
            }
            return null;
        }
        public List<E87LoadPort> GetAll()
        {
            // Returns a new list, so callers can change it without touching the collection.
            return _lpCollection.Values.ToList();
        }
        /// <summary>
        /// 获取所有的装载port的id
        /// </summary>
        /// <returns></returns>
        public List<int> GetAids()
        {
            return _lpCollection.Keys.ToList();
        }
    }
}
