// Stand-in for the runtime framework's data center (Aitex.Core.RT.DataCenter): named getters that
// the runtime polls.
using System;
using System.Collections.Concurrent;

namespace Aitex.Core.RT.DataCenter
{
    public class SubscriptionAttribute : Attribute
    {
        public enum FLAG
        {
            SaveDB,
            IgnoreSaveDB,
        }
    }

    public static class DATA
    {
        private static readonly ConcurrentDictionary<string, Func<object>> s_getters = new ConcurrentDictionary<string, Func<object>>();

        public static void Subscribe(string key, Func<object> getter)
        {
            s_getters[key] = getter;
        }

        /// <summary>
        /// The flag is accepted and ignored: nothing is saved to a database here.
        /// </summary>
        public static void Subscribe(string key, Func<object> getter, SubscriptionAttribute.FLAG flag)
        {
            Subscribe(key, getter);
        }

        /// <summary>
        /// Calls the getter of the key; null for an unknown key.
        /// </summary>
        public static object Poll(string key)
        {
            return key != null && s_getters.TryGetValue(key, out var getter) ? getter() : null;
        }
    }
}
