// Stand-in for the runtime framework's operation center (Aitex.Core.RT.OperationCenter): one
// handler per operation name, invoked by the runtime and by the driver.
using System;
using System.Collections.Concurrent;
using Aitex.Core.RT.Log;

namespace Aitex.Core.RT.OperationCenter
{
    public static class OP
    {
        private static readonly ConcurrentDictionary<string, Func<string, object[], bool>> s_handlers = new ConcurrentDictionary<string, Func<string, object[], bool>>();

        public static void Subscribe(string key, Func<string, object[], bool> handler)
        {
            s_handlers[key] = handler;
        }

        public static bool DoOperation(string key, params object[] args)
        {
            if (!s_handlers.TryGetValue(key, out var handler))
            {
                LOG.Error("No operation '" + key + "'");
                return false;
            }
            return handler(key, args);
        }
    }
}
