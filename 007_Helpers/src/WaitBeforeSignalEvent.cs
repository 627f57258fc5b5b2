/*
 * Blocks the calling thread for a fixed delay, then sets the given wait handle, so anything
 * waiting on that handle is released only after the delay has passed.
 */
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Wait active before fire an event
    /// </summary>
    public class WaitBeforeSignalEvent
    {
        #region Contructors
        public WaitBeforeSignalEvent(EventWaitHandle eventWaitHandle, int millisecondsBeforeSignalizeEvent)
        {
            m_EventWaitHandle = eventWaitHandle;
            m_MillisecondsBeforeSignalizeEvent = millisecondsBeforeSignalizeEvent;
        }
        #endregion

        public void StartWaiting()
        {
            // Thread.Sleep runs on the calling thread, so StartWaiting blocks its caller for the
            // whole delay before the handle is set.
            Thread.Sleep(m_MillisecondsBeforeSignalizeEvent);
            m_EventWaitHandle.Set();
        }

        #region private members
        private EventWaitHandle m_EventWaitHandle;
        private int m_MillisecondsBeforeSignalizeEvent;
        #endregion
    }
}
