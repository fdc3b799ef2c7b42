using System.Collections.Generic;

namespace SecsGem.Core.Application.Utility
{
    public class SlotMapUtil
    {
        /// <summary>
        /// Passes only when every requested slot appears in the map as a key; the bool value is
        /// never read. An empty slot list always passes.
        /// </summary>
        public static bool CheckSlot(List<int> slots, Dictionary<int, bool> slotMapResult)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (!slotMapResult.ContainsKey(slots[i]))
                {

                    return false;
                }
            }

            return true;
        }
    }
}
