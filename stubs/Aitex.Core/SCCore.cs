// Stand-in for the runtime framework's settings store (Aitex.Core.RT.SCCore): the items of
// Config/sc.xml in the application's folder, read on first use and changed in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Aitex.Core.RT.SCCore
{
    public class SCConfigItem
    {
        public string PathName { get; set; }
        public object Value { get; set; }
        public object Default { get; set; }
        public object Max { get; set; }
        public object Min { get; set; }
    }

    /// <summary>
    /// sc.xml: &lt;Items&gt;&lt;Item Name="" Value="" Default="" Min="" Max=""/&gt;...&lt;/Items&gt;.
    /// </summary>
    public static class SC
    {
        private static readonly Lazy<Dictionary<string, SCConfigItem>> s_items = new Lazy<Dictionary<string, SCConfigItem>>(Load);

        /// <summary>
        /// Event source name of the S14 object services.
        /// </summary>
        public static string S14 { get { return "S14"; } }

        private static Dictionary<string, SCConfigItem> Load()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Config", "sc.xml");
            var items = new Dictionary<string, SCConfigItem>();
            if (!File.Exists(path))
                return items;
            foreach (var element in XDocument.Load(path).Root.Elements("Item"))
            {
                var item = new SCConfigItem
                {
                    PathName = (string)element.Attribute("Name"),
                    Value = (string)element.Attribute("Value"),
                    Default = (string)element.Attribute("Default"),
                    Min = (string)element.Attribute("Min"),
                    Max = (string)element.Attribute("Max"),
                };
                items[item.PathName] = item;
            }
            return items;
        }

        public static bool ContainsItem(string name)
        {
            return s_items.Value.ContainsKey(name);
        }

        public static T GetValue<T>(string name)
        {
            return (T)Convert.ChangeType(GetStringValue(name), typeof(T), CultureInfo.InvariantCulture);
        }

        public static string GetStringValue(string name)
        {
            return Convert.ToString(s_items.Value[name].Value, CultureInfo.InvariantCulture);
        }

        public static void SetItemValue(string name, object value)
        {
            s_items.Value[name].Value = value;
        }

        public static void SetItemValueStringFormat(string name, string value)
        {
            SetItemValue(name, value);
        }

        public static List<SCConfigItem> GetItemList()
        {
            return s_items.Value.Values.ToList();
        }
    }
}
