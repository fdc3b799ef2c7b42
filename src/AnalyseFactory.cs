/*
 * Routes an incoming SECS message to a shared handler chosen by its stream and function numbers. A
 * static table maps either an exact stream-function pair or a whole stream to a singleton
 * Analyser. CreateAnalyser tries the exact key first, then the stream key, and returns
 * ErrorAnalyser when neither is present.
 */
using Aitex.Core.Util;
using SecsGem.Core.Application.E40;
using SecsGem.Core.Application.E87;
using SecsGem.Core.Application.E94;
using SecsGem.Core.Application.E94.Analyser;
using SecsGem.Core.Application.Gem;
using System.Collections.Generic;

namespace SecsGem.Core.Application
{
    public class AnalyseFactory
    {
        /// <summary>
        /// Exact keys win over stream keys. S14F9 goes to S14F9Analyser, while any other S14
        /// function goes to ObjectAnalyser. S16F27 is served by S14F9Analyser rather than by the
        /// S16 entry. Every value is a shared singleton instance.
        /// </summary>
        private static Dictionary<string, Analyser> analyseStrategies = new Dictionary<string, Analyser>
        {
            {"S1F1", Singleton<S1F1Analyser>.Instance},
            {"S1F2", Singleton<S1F1Analyser>.Instance},
            {"S2F41", Singleton<Stream2_S2F49_Analyser>.Instance},
            {"S2F49", Singleton<Stream2_S2F49_Analyser>.Instance},
            {"S3", Singleton<E87CarrierAnalyser>.Instance},
            {"S6F11", Singleton<S6F11Analyser>.Instance},
            {"S6F23", Singleton<SpoolingAnalyser>.Instance},
            {"S7", Singleton<S7Analyser>.Instance},
            {"S10", Singleton<Stream10_S10F3_Analyser>.Instance},
            {"S14", Singleton<ObjectAnalyser>.Instance},
            {"S14F9",Singleton<S14F9Analyser>.Instance },
            {"S16F27",Singleton<S14F9Analyser>.Instance },
            {"S16",Singleton<E40ProcessJobAnalyser>.Instance },
        };

        /// <summary>
        /// Looks up the exact "S&lt;stream&gt;F&lt;function&gt;" key first, then a stream-only
        /// "S&lt;stream&gt;" key, and falls back to ErrorAnalyser.
        /// </summary>
        public static Analyser CreateAnalyser(byte stream, byte function)
        {
            // Bytes are formatted in decimal without padding. Stream 3, function 17 gives "S3F17",
            // which is absent, so the "S3" key selects E87CarrierAnalyser.
            var secsFunc = string.Format("S{0}F{1}", stream, function);
            var commandFunc = string.Format("S{0}", stream);

            if (analyseStrategies.ContainsKey(secsFunc))
                return analyseStrategies[secsFunc];
            else if (analyseStrategies.ContainsKey(commandFunc))
                return analyseStrategies[commandFunc];
            return Singleton<ErrorAnalyser>.Instance;
        }
    }
}
