// Stand-in for the HSMS driver's spooling (SecsGem.Hsms.Core.Spooling): keeps what could not be sent
// while spooling is enabled, until the host purges or requests it. The spool is active from the first
// message spooled until it is set inactive, purged or fully transmitted.
using System;
using System.Collections.Concurrent;
using Aitex.Core.Util;
using SecsGem.Core;
using SecsGem.Core.SecsEnumData;

namespace SecsGem.Hsms.Core.Spooling
{
    public class SpoolingManager
    {
        private readonly ConcurrentQueue<SecsMessage> _spooled = new ConcurrentQueue<SecsMessage>();

        public static SpoolingManager Instance
        {
            get { return Singleton<SpoolingManager>.Instance; }
        }

        public bool IsActive { get; set; }

        /// <summary>
        /// Whether spooling is enabled; set by the driver.
        /// </summary>
        internal bool IsEnabled { get; set; }

        /// <summary>
        /// Sends a message to the host side; set by the driver.
        /// </summary>
        internal Action<SecsMessage> Deliver { get; set; }

        internal bool Spool(SecsMessage message)
        {
            if (IsEnabled)
            {
                _spooled.Enqueue(message);
                IsActive = true;
            }
            return IsEnabled;
        }

        public void Purge()
        {
            _spooled.Clear();
            IsActive = false;
        }

        public SecsRSDA StartTransmit()
        {
            if (_spooled.IsEmpty)
                return SecsRSDA.NoSpooledData;
            while (_spooled.TryDequeue(out var message))
                Deliver(message);
            IsActive = false;
            return SecsRSDA.OK;
        }

        public void SetInActive()
        {
            IsActive = false;
        }
    }
}
