
namespace SecsGem.Core.Application.E94.Model
{
    /// <summary>
    /// Spec.26 SSTG-009 v2.5 25.4.2.1 External Call
    /// </summary>
    public class E94MaterialOutStatus
    {
        /// <summary>
        /// 物料搬送到的目的地
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// 作为外部调用输入变量，传输每个载体系统的物料状态
        /// </summary>
        public int MaterialStatus { get; set; }
    }
}
