// Stand-in for the HSMS driver's spooling (SecsGem.Hsms.Core.Spooling): keeps what could not be sent
// while spooling is active, until the host purges or requests it.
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
        /// Sends a message to the host side; set by the driver.
        /// </summary>
        internal Action<SecsMessage> Deliver { get; set; }

        internal bool Spool(SecsMessage message)
        {
            if (IsActive)
                _spooled.Enqueue(message);
            return IsActive;
        }

        public void Purge()
        {
            _spooled.Clear();
        }

        public SecsRSDA StartTransmit()
        {
            if (_spooled.IsEmpty)
                return SecsRSDA.NoSpooledData;
            while (_spooled.TryDequeue(out var message))
                Deliver(message);
            return SecsRSDA.OK;
        }

        public void SetInActive()
        {
            IsActive = false;
        }
    }
}
