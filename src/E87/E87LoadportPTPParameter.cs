namespace SecsGem.Core.Application.E87
{
    /// <summary>
    /// S3F25 port action parameter names.
    /// </summary>
    public class E87LoadportPTPParameter
    {
        public const string SERVICESTATUS = "ServiceStatus";
    }
}
