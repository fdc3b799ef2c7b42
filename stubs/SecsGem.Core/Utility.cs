// Stand-in for the utilities of the SECS/GEM library (SecsGem.Core.Utility): the GEM configuration
// read from its XML file, item conversions, common message bodies, remote-command parsing and the
// runtime's key names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SecsGem.Core.EnumData;
using SecsGem.Core.ItemModel;
using SecsGem.Core.Model;
using SecsGem.Core.SecsEnumData;
using SecsGem.Core.Variables;

namespace SecsGem.Core.Utility
{
    /// <summary>
    /// One module's GEM configuration. The file:
    /// &lt;GemConfiguration&gt;
    ///   &lt;SystemInfo ModelName SoftwareRevision TimeFormat Encoding SupportValidIpRestrict ValidIps/&gt;
    ///   &lt;StatusVariables|DataVariables|EquipmentConstants&gt;&lt;Variable Id LogicalName Format [Value]/&gt;...
    ///   &lt;Reports&gt;&lt;Report Id&gt;&lt;Variable Id Kind="Status|Data"/&gt;...
    ///   &lt;CollectionEvents&gt;&lt;Event Id Name&gt;&lt;Report Id/&gt;...
    ///   &lt;Alarms&gt;&lt;Alarm Id Name Text/&gt;...
    /// </summary>
    internal class GemConfiguration
    {
        public SystemInfo SystemInfo;
        public Encoding Encoding;
        public List<StatusVariable> StatusVariables;
        public List<DataVariable> DataVariables;
        public List<EquipmentVariable> EquipmentConstants;
        public List<Report> Reports;
        public List<CollectionEvent> CollectionEvents;
        public List<Alarm> Alarms;
        public ControlState ControlState;

        public static GemConfiguration Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var info = root.Element("SystemInfo");
            var config = new GemConfiguration
            {
                SystemInfo = new SystemInfo
                {
                    ModelName = (string)info.Attribute("ModelName"),
                    SoftwareRevision = (string)info.Attribute("SoftwareRevision"),
                    TimeFormat = (string)info.Attribute("TimeFormat"),
                    Encoding = (string)info.Attribute("Encoding"),
                    SupportValidIpRestrict = (bool?)info.Attribute("SupportValidIpRestrict") ?? false,
                    ValidIps = (string)info.Attribute("ValidIps") ?? "",
                },
                StatusVariables = Variables<StatusVariable>(root, "StatusVariables"),
                DataVariables = Variables<DataVariable>(root, "DataVariables"),
                EquipmentConstants = Variables<EquipmentVariable>(root, "EquipmentConstants"),
                Reports = Children(root, "Reports").Select(r => new Report
                {
                    Id = (int)r.Attribute("Id"),
                    Variables = r.Elements("Variable").Select(v => new ReportVariable
                    {
                        Id = (int)v.Attribute("Id"),
                        VariableType = Enum.Parse<ReportVariableType>((string)v.Attribute("Kind")),
                    }).ToList(),
                }).ToList(),
                CollectionEvents = Children(root, "CollectionEvents").Select(e => new CollectionEvent
                {
                    Id = (long)e.Attribute("Id"),
                    Name = (string)e.Attribute("Name"),
                    Reports = e.Elements("Report").Select(r => (int)r.Attribute("Id")).ToList(),
                }).ToList(),
                Alarms = Children(root, "Alarms").Select(a => new Alarm
                {
                    Id = (int)a.Attribute("Id"),
                    Name = (string)a.Attribute("Name"),
                    Text = (string)a.Attribute("Text"),
                }).ToList(),
            };
            config.Encoding = Encoding.GetEncoding(config.SystemInfo.Encoding ?? "us-ascii");
            foreach (var constant in Children(root, "EquipmentConstants"))
            {
                var variable = config.EquipmentConstants.First(v => v.Id == (int)constant.Attribute("Id"));
                variable.Value = ItemUtil.GetItem(variable.ValueType, (string)constant.Attribute("Value"), config.Encoding);
            }
            return config;
        }

        private static IEnumerable<XElement> Children(XElement root, string name)
        {
            return root.Element(name)?.Elements() ?? Enumerable.Empty<XElement>();
        }

        private static List<T> Variables<T>(XElement root, string name) where T : Variable, new()
        {
            return Children(root, name).Select(v => new T
            {
                Id = (int)v.Attribute("Id"),
                LogicalName = (string)v.Attribute("LogicalName"),
                ValueType = Enum.Parse<DataFormat>((string)v.Attribute("Format")),
            }).ToList();
        }
    }

    public static class SecsGemDataUtil
    {
        private static readonly ConcurrentDictionary<string, GemConfiguration> s_modules = new ConcurrentDictionary<string, GemConfiguration>();

        internal static void Register(string moduleName, GemConfiguration configuration)
        {
            s_modules[moduleName] = configuration;
        }

        internal static GemConfiguration Get(string moduleName)
        {
            return s_modules[moduleName];
        }

        public static Encoding GetEncoding(string moduleName)
        {
            return Get(moduleName).Encoding;
        }

        public static string GetSystemTimeFormat(string moduleName)
        {
            return Get(moduleName).SystemInfo.TimeFormat;
        }

        public static SystemInfo GetSystemInfo(string moduleName)
        {
            return Get(moduleName).SystemInfo;
        }

        public static List<int> GetAllStatusVariableIds(string moduleName)
        {
            return Get(moduleName).StatusVariables.Select(v => v.Id).ToList();
        }

        public static StatusVariable GetStatusVariableById(string moduleName, int id)
        {
            return Get(moduleName).StatusVariables.FirstOrDefault(v => v.Id == id);
        }

        public static DataVariable GetDataVariableById(string moduleName, int id)
        {
            return Get(moduleName).DataVariables.FirstOrDefault(v => v.Id == id);
        }

        public static Report GetReportById(string moduleName, int id)
        {
            return Get(moduleName).Reports.FirstOrDefault(r => r.Id == id);
        }

        public static CollectionEvent GetCollectionEventByName(string moduleName, string name)
        {
            return Get(moduleName).CollectionEvents.FirstOrDefault(e => e.Name == name);
        }

        public static List<EquipmentVariable> GetEquipmentVariables(string moduleName)
        {
            return Get(moduleName).EquipmentConstants;
        }

        public static void SetControlState(string moduleName, ControlState state)
        {
            Get(moduleName).ControlState = state;
        }
    }

    public static class EquipmentVariableUtil
    {
        /// <summary>
        /// Writes the constants' values back into the GEM configuration file.
        /// </summary>
        public static void SaveEquipmentVariables(List<EquipmentVariable> variables, string path)
        {
            var document = XDocument.Load(path);
            foreach (var element in document.Root.Element("EquipmentConstants").Elements())
            {
                var variable = variables.FirstOrDefault(v => v.Id == (int)element.Attribute("Id"));
                if (variable?.Value != null)
                    element.SetAttributeValue("Value", variable.Value.GetValue());
            }
            document.Save(path);
        }
    }

    public static class ItemUtil
    {
        public static int GetIntPropertyValue(Item item)
        {
            return int.Parse(item.GetValue(), CultureInfo.InvariantCulture);
        }

        public static uint GetUIntPropertyValue(Item item)
        {
            return uint.Parse(item.GetValue(), CultureInfo.InvariantCulture);
        }

        public static bool GetBoolPropertyValue(Item item)
        {
            return bool.Parse(item.GetValue());
        }

        /// <summary>
        /// The texts of a list's children, or the item's own text.
        /// </summary>
        public static List<string> GetStringListPropertyValue(Item item)
        {
            return item.IsArray ? item.DataItems.Select(i => i.GetString()).ToList() : new List<string> { item.GetString() };
        }

        /// <summary>
        /// The values of a list's children, or the item's own values.
        /// </summary>
        public static List<int> GetIntListPropertyValue(Item item)
        {
            return item.IsArray
                ? item.DataItems.Select(GetIntPropertyValue).ToList()
                : item.Values.Select(v => Convert.ToInt32(v, CultureInfo.InvariantCulture)).ToList();
        }

        public static bool IsInteger(Item item)
        {
            switch (item.Format)
            {
                case DataFormat.I1: case DataFormat.I2: case DataFormat.I4: case DataFormat.I8:
                case DataFormat.U1: case DataFormat.U2: case DataFormat.U4: case DataFormat.U8:
                    return true;
                default:
                    return false;
            }
        }

        public static Item GetEmptyItem(DataFormat valueType, Encoding encoding)
        {
            return GetItem(valueType, null, encoding);
        }

        /// <summary>
        /// An item of the format holding the value converted to it; an item is kept as it is.
        /// </summary>
        public static Item GetItem(DataFormat valueType, object value, Encoding encoding)
        {
            if (value is Item item)
                return item;
            if (valueType == DataFormat.List)
                return new ListItem();
            if (valueType == DataFormat.ASCII || valueType == DataFormat.CH)
                return new StringItem(valueType, Convert.ToString(value, CultureInfo.InvariantCulture), encoding);
            if (value == null || value as string == string.Empty)
                return new Item(valueType);
            return new Item(valueType, value);
        }
    }

    public static class SecsMessageFactory
    {
        /// <summary>
        /// S16 status: L,2 &lt;BOOLEAN ACKA&gt; &lt;L,n &lt;L,2 &lt;U4 ERRCODE&gt; &lt;A ERRTEXT&gt;&gt;&gt;, the error list
        /// empty on success.
        /// </summary>
        public static Item CreateS16Acknowledge(string moduleName, bool result, string reason)
        {
            var errors = new ListItem();
            if (!result)
                errors.AddItem(new ListItem(new UIntItem((uint)ERRORCODET.REJECTED_ACKNOWLEDGE),
                    new StringItem(DataFormat.ASCII, reason, SecsGemDataUtil.GetEncoding(moduleName))));
            return new ListItem(new BooleanItem(result), errors);
        }
    }

    public static class RemoteControlUtil
    {
        /// <summary>
        /// S2F41: L,2 RCMD L,n; S2F49: L,4 DATAID OBJSPEC RCMD L,n; each parameter L,2 CPNAME CPVAL.
        /// </summary>
        public static RemoteCommand AnalyseRemoteCommand(SecsMessage message)
        {
            var items = message.Data.DataItems;
            int first = message.Header.Function == 49 ? 2 : 0;
            var command = new RemoteCommand { CommandName = items[first].GetString() };
            foreach (var parameter in items[first + 1].DataItems)
            {
                var value = parameter.DataItems[1];
                command.Parameters.Add(new ItemParameter
                {
                    Name = parameter.DataItems[0].GetString(),
                    IsArray = value.IsArray,
                    Value = value.GetValue(),
                    Values = value.IsArray ? value.DataItems.Select(v => v.GetValue()).ToArray() : null,
                });
            }
            return command;
        }
    }

    public class StringUtil
    {
        public const string None = "None";
    }

    public class SecsGemKeyword
    {
        /// <summary>
        /// Logical name of the clock status variable.
        /// </summary>
        public static string CurrentTime = "Clock";
    }

    /// <summary>
    /// Names the runtime, the driver and the application share: DATA keys, operations, GEM
    /// commands (the GemCommand argument) and settings.
    /// </summary>
    public class SecsGemKeys
    {
        public const string EqupmentStatus = "SecsGem.CommunicationState";
        public const string CurrentControlState = "SecsGem.CurrentControlState";
        public const string ControlState = "SecsGem.ControlState";

        public const string GemCommand = "SecsGem.GemCommand";
        public const string ProcessJobStateChanged = "SecsGem.ProcessJobStateChanged";
        public const string ControlJobStateChanged = "SecsGem.ControlJobStateChanged";
        public const string ModuleStatus = ".ModuleStatus";
        public const string ModuleDataVariable = ".ModuleDataVariable";
        public const string ModuleControlStatus = ".ModuleControlStatus";
        public const string SetEquipmentConstant = "SecsGem.SetEquipmentConstant";

        public const string StartModuleComms = "1";
        public const string StopModuleComms = "2";
        public const string SetOnlineLocal = "3";
        public const string SetRemote = "4";
        public const string SetOffline = "5";
        public const string SetOnlineRemote = "6";
        public const string EnableSpooling = "7";
        public const string DisableSpooling = "8";

        public const string T3 = "SecsGem.T3";
        public const string T5 = "SecsGem.T5";
        public const string T6 = "SecsGem.T6";
        public const string T7 = "SecsGem.T7";
        public const string T8 = "SecsGem.T8";
        public const string Port = "SecsGem.Port";
        public const string HeartInterval = "SecsGem.HeartInterval";
        public const string WaitForLocalMode = "SecsGem.WaitForLocalMode";
        public const string HostInitOfflineEnable = "SecsGem.HostInitOfflineEnable";
        public const string SessionId = "SecsGem.SessionId";
    }
}
