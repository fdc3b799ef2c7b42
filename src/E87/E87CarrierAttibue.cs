namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// S3F17 and S14F1 carrier attribute names, lower case because they are matched after ToLower.
    /// </summary>
    public class E87CarrierAttibue
    {
        public const string CARRIERID = "carrierid";
        public const string CAPACITY = "capacity";
        public const string CARRIERIDSTATUS = "carrieridstatus";
        public const string CARRIERACCESSINGSTATUS = "carrieraccessingstatus";
        public const string LOCATIONID = "locationid";
        public const string SLOTMAPSTATUS = "slotmapstatus";
        public const string SUBSTRATECOUNT = "substratecount";
        public const string USAGE = "usage";
        public const string CARRIERCONTENTMAP = "contentmap";
        public const string SLOTMAP = "slotmap";
    }
}
