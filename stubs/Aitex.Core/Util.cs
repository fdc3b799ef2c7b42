// Stand-in for the runtime framework's utility types (Aitex.Core.Util, Aitex.Core.Utilities):
// singletons, serializable dictionaries, periodic background jobs and enum loops.
using System;
using System.Collections.Generic;
using System.Threading;
using Aitex.Core.RT.Log;

namespace Aitex.Core.Util
{
    /// <summary>
    /// One lazily created, thread-safe instance per T.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> s_instance = new Lazy<T>(() => new T(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance
        {
            get { return s_instance.Value; }
        }
    }

    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    /// <summary>
    /// Calls the function on a background thread every interval until it returns false.
    /// </summary>
    public class PeriodicJob
    {
        private readonly Thread _thread;

        public PeriodicJob(int interval, Func<bool> func, string name, bool isStartNow, bool isBackground)
        {
            _thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        if (!func())
                            return;
                    }
                    catch (Exception ex)
                    {
                        LOG.Error(name + ": " + ex);
                    }
                    Thread.Sleep(interval);
                }
            });
            _thread.Name = name;
            _thread.IsBackground = isBackground;
            if (isStartNow)
                _thread.Start();
        }
    }

}

namespace Aitex.Core.Utilities
{
    public static class EnumLoop<T> where T : struct, Enum
    {
        public static void ForEach(Action<T> action)
        {
            foreach (T value in Enum.GetValues(typeof(T)))
                action(value);
        }
    }
}
