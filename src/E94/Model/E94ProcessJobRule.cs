/*
 * Pairs a process job id with its control and output rules. The control-job service reads only
 * ProcessJobId.
 */
namespace SecsGem.Core.Application.E94.Model
{
    public class E94ProcessJobRule
    {
        public string ProcessJobId { get; set; }

        public E94ControlRule ControlRule { get; set; }

        /// <summary>
        /// 加工完成后的允许输出的rule：1、Ture（可输出）；2、False（不可输出）；3、IfOK（加工正常可输出，加工异常不可输出）
        /// </summary>
        public int OutputRule { get; set; }
    }
}
