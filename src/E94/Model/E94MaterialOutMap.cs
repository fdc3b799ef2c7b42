/*
 * Pairs slots in a source carrier with slots in a destination carrier for material output.
 */
using System.Collections.Generic;

namespace SecsGem.Core.Application.E94.Model
{
    /// <summary>
    /// 载体系统，物料对应关系--25.2
    /// </summary>
    public class E94MaterialOutMap
    {
        public string SourceCarrierId { get; set; }

        public List<int> SourceSubstrateLocations { get; set; }

        public string DestinationCarrierId { get; set; }

        public List<int> DestinationSubstrateLocations { get; set; }
    }
}
