// Stand-in for the GEM variable model of the SECS/GEM library (SecsGem.Core.Variables, SecsGem.Core.Model):
// what the GEM configuration file defines, and parsed remote commands.
using System.Collections.Generic;
using SecsGem.Core.EnumData;
using SecsGem.Core.ItemModel;

namespace SecsGem.Core.Variables
{
    public class Variable
    {
        public int Id { get; set; }
        public string LogicalName { get; set; }
        public Item Value { get; set; }
        public DataFormat ValueType { get; set; }
    }

    public class StatusVariable : Variable
    {
    }

    public class DataVariable : Variable
    {
    }

    public class EquipmentVariable : Variable
    {
    }

    public class ReportVariable
    {
        public int Id { get; set; }
        public ReportVariableType VariableType { get; set; }
    }

    public class Report
    {
        public int Id { get; set; }
        public List<ReportVariable> Variables { get; set; } = new List<ReportVariable>();
    }

    public class CollectionEvent
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<int> Reports { get; set; } = new List<int>();
    }

    public class Alarm
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class SystemInfo
    {
        public string ModelName { get; set; }
        public string SoftwareRevision { get; set; }
        public string TimeFormat { get; set; }
        public string Encoding { get; set; }
        public bool SupportValidIpRestrict { get; set; }
        public string ValidIps { get; set; }
    }
}

namespace SecsGem.Core.Model
{
    public class ItemParameter
    {
        public string Name { get; set; }
        public bool IsArray { get; set; }
        public string Value { get; set; }
        public string[] Values { get; set; }
    }

    public class RemoteCommand
    {
        public string CommandName { get; set; }
        public List<ItemParameter> Parameters { get; set; } = new List<ItemParameter>();
    }
}
