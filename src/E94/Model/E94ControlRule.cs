namespace SecsGem.Core.Application.E94.Model
{
    /// <summary>
    /// ControlJobControl: 信息描述如何处理carrier中的process job，only one Rule can be declared for a ControlJob
    /// </summary>
    public class E94ControlRule
    {
        public string RuleName { get; set; }

        public string RuleValue { get; set; }
    }
}
