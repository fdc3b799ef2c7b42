/*
 * Declines every message it is given by returning false and sends no reply of its own.
 */
using Aitex.Core.RT.Log;
using SecsGem.Core.Utility;
using Aitex.Core.Util;

namespace SecsGem.Core.Application.Gem
{
    public class ErrorAnalyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            //收到回复消息,不回复
            return false;
        }
    }
}
