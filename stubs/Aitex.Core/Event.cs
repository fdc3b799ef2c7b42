// Stand-in for the runtime framework's event center (Aitex.Core.RT.Event): keeps the declared
// events, logs every notification and raises it as a .NET event for the runtime.
using System;
using System.Collections.Concurrent;
using Aitex.Core.Util;

namespace Aitex.Core.RT.Event
{
    public enum EventLevel
    {
        Information,
        Alarm,
    }

    public enum EventType
    {
        EventUI_Notify,
    }

    public class EventItem
    {
        public EventItem(string source, string name, string description)
            : this(source, name, description, EventLevel.Information, EventType.EventUI_Notify)
        {
        }

        public EventItem(string source, string name, string description, EventLevel level, EventType type)
        {
            Source = source;
            Name = name;
            Description = description;
            Level = level;
            Type = type;
        }

        public string Source { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public EventLevel Level { get; set; }
        public EventType Type { get; set; }
    }

    public static class EV
    {
        private static readonly ConcurrentDictionary<string, EventItem> s_items = new ConcurrentDictionary<string, EventItem>();

        /// <summary>
        /// Raised for every notification with the event name and its data.
        /// </summary>
        public static event Action<string, object> Notified;

        public static void Subscribe(EventItem item)
        {
            s_items[item.Name] = item;
        }

        public static void Notify(string eventName, SerializableDictionary<string, object> data)
        {
            Raise(eventName, data, data == null ? "" : string.Join(", ", data));
        }

        public static void Notify(string source, string name, string text)
        {
            Raise(name, text, source + ": " + text);
        }

        private static void Raise(string name, object data, string text)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [EVENT] {name} {text}");
            Notified?.Invoke(name, data);
        }
    }
}
