// Stand-in for the runtime framework's log (Aitex.Core.RT.Log): one line per call on standard output.
using System;
using MECF.Framework.Common.Equipment;

namespace Aitex.Core.RT.Log
{
    public enum eEvent
    {
        ERR_SECS,
        ERR_DEBUG,
    }

    public static class LOG
    {
        public static void Write(eEvent id, ModuleName module, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{id}] {module}: {message}");
        }

        public static void Error(string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [ERROR] {message}");
        }
    }
}
