using System.Collections.Generic;

namespace SecsGem.Core.Application.Utility
{
    public class SlotMapUtil
    {
        /// <summary>
        /// Passes only when every requested slot holds a substrate in the map. An empty slot list
        /// always passes.
        /// </summary>
        public static bool CheckSlot(List<int> slots, Dictionary<int, bool> slotMapResult)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (!slotMapResult.TryGetValue(slots[i], out bool occupied) || !occupied)
                {

                    return false;
                }
            }

            return true;
        }
    }
}
