// Stand-in for the SECS-II item model of the SECS/GEM library (SecsGem.Core, SecsGem.Core.ItemModel):
// items hold their format and values and print as SML text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SecsGem.Core
{
    /// <summary>
    /// SECS-II item formats (SEMI E5 format codes).
    /// </summary>
    public enum DataFormat
    {
        List = 0x00,
        SecsBinary = 0x08,
        Boolean = 0x09,
        ASCII = 0x10,
        CH = 0x12,
        I8 = 0x18,
        I1 = 0x19,
        I2 = 0x1A,
        I4 = 0x1C,
        F8 = 0x20,
        F4 = 0x24,
        U8 = 0x28,
        U1 = 0x29,
        U2 = 0x2A,
        U4 = 0x2C,
    }
}

namespace SecsGem.Core.ItemModel
{
    public class Item
    {
        private static readonly Dictionary<DataFormat, Type> s_types = new Dictionary<DataFormat, Type>
        {
            { DataFormat.SecsBinary, typeof(byte) }, { DataFormat.Boolean, typeof(bool) },
            { DataFormat.I8, typeof(long) }, { DataFormat.I1, typeof(sbyte) }, { DataFormat.I2, typeof(short) },
            { DataFormat.I4, typeof(int) }, { DataFormat.F8, typeof(double) }, { DataFormat.F4, typeof(float) },
            { DataFormat.U8, typeof(ulong) }, { DataFormat.U1, typeof(byte) }, { DataFormat.U2, typeof(ushort) },
            { DataFormat.U4, typeof(uint) },
        };

        /// <summary>
        /// Values of a numeric or boolean item; a list keeps its children in DataItems.
        /// </summary>
        protected List<object> m_values = new List<object>();

        public Item(DataFormat format, params object[] values)
        {
            Format = format;
            IsArray = format == DataFormat.List;
            DataItems = new List<Item>();
            if (s_types.TryGetValue(format, out var type))
                m_values.AddRange(values.Select(v => Convert.ChangeType(v, type, CultureInfo.InvariantCulture)));
        }

        public List<Item> DataItems { get; set; }

        public DataFormat Format { get; set; }

        /// <summary>
        /// True for a list item.
        /// </summary>
        public bool IsArray { get; set; }

        public Item this[int index]
        {
            get { return DataItems[index]; }
        }

        public void AddItem(Item item)
        {
            DataItems.Add(item);
        }

        public void AddList()
        {
            DataItems.Add(new ListItem());
        }

        public virtual int Count()
        {
            return IsArray ? DataItems.Count : m_values.Count;
        }

        public virtual string GetString()
        {
            return string.Join(" ", m_values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The first value as text ("13", "True"); empty when there is none.
        /// </summary>
        public virtual string GetValue()
        {
            return m_values.Count == 0 ? string.Empty : Convert.ToString(m_values[0], CultureInfo.InvariantCulture);
        }

        internal IEnumerable<object> Values
        {
            get { return m_values; }
        }

        public virtual byte[] GetMemory()
        {
            return m_values.SelectMany(ToBytes).ToArray();
        }

        public byte GetBytePropertyValue()
        {
            return Convert.ToByte(m_values[0], CultureInfo.InvariantCulture);
        }

        private static byte[] ToBytes(object value)
        {
            switch (value)
            {
                case byte b: return new[] { b };
                case sbyte sb: return new[] { (byte)sb };
                case bool flag: return new[] { flag ? (byte)1 : (byte)0 };
                case short s: return BitConverter.GetBytes(s).Reverse().ToArray();
                case ushort us: return BitConverter.GetBytes(us).Reverse().ToArray();
                case int i: return BitConverter.GetBytes(i).Reverse().ToArray();
                case uint ui: return BitConverter.GetBytes(ui).Reverse().ToArray();
                case long l: return BitConverter.GetBytes(l).Reverse().ToArray();
                case ulong ul: return BitConverter.GetBytes(ul).Reverse().ToArray();
                case float f: return BitConverter.GetBytes(f).Reverse().ToArray();
                default: return BitConverter.GetBytes((double)value).Reverse().ToArray();
            }
        }

        /// <summary>
        /// SML text, for logs.
        /// </summary>
        public override string ToString()
        {
            return ToSml(0);
        }

        internal virtual string ToSml(int indent)
        {
            string pad = new string(' ', indent * 2);
            if (IsArray)
            {
                var text = new StringBuilder(pad + "<L [" + DataItems.Count + "]");
                foreach (var child in DataItems)
                    text.Append('\n').Append(child.ToSml(indent + 1));
                return text.Append('\n').Append(pad).Append('>').ToString();
            }
            string name = Format == DataFormat.SecsBinary ? "B" : Format == DataFormat.Boolean ? "BOOLEAN" : Format.ToString();
            return pad + "<" + name + (m_values.Count == 0 ? "" : " " + GetString()) + ">";
        }
    }

    public class ListItem : Item
    {
        public ListItem(params Item[] items)
            : base(DataFormat.List)
        {
            DataItems.AddRange(items);
        }
    }

    /// <summary>
    /// ASCII, CH (two-byte characters) or binary text.
    /// </summary>
    public class StringItem : Item
    {
        private readonly string m_text;
        private readonly Encoding m_encoding;

        public StringItem(DataFormat format, string value, Encoding encoding)
            : base(format)
        {
            m_text = value ?? string.Empty;
            m_encoding = encoding ?? Encoding.ASCII;
        }

        public override int Count()
        {
            return m_text.Length;
        }

        public override string GetString()
        {
            return m_text;
        }

        public override string GetValue()
        {
            return m_text;
        }

        public override byte[] GetMemory()
        {
            return m_encoding.GetBytes(m_text);
        }

        internal override string ToSml(int indent)
        {
            string name = Format == DataFormat.SecsBinary ? "B" : Format == DataFormat.CH ? "J" : "A";
            return new string(' ', indent * 2) + "<" + name + " \"" + m_text + "\">";
        }
    }

    public class BooleanItem : Item
    {
        public BooleanItem(params bool[] values) : base(DataFormat.Boolean, values.Cast<object>().ToArray()) { }
    }

    public class ByteItem : Item
    {
        public ByteItem(params byte[] values) : base(DataFormat.U1, values.Cast<object>().ToArray()) { }
    }

    public class SbyteItem : Item
    {
        public SbyteItem(params sbyte[] values) : base(DataFormat.I1, values.Cast<object>().ToArray()) { }
    }

    public class UShortItem : Item
    {
        public UShortItem(params ushort[] values) : base(DataFormat.U2, values.Cast<object>().ToArray()) { }
    }

    public class IntItem : Item
    {
        public IntItem(params int[] values) : base(DataFormat.I4, values.Cast<object>().ToArray()) { }
    }

    public class UIntItem : Item
    {
        public UIntItem(params uint[] values) : base(DataFormat.U4, values.Cast<object>().ToArray()) { }
    }

    public class LongItem : Item
    {
        public LongItem(params long[] values) : base(DataFormat.I8, values.Cast<object>().ToArray()) { }
    }
}
