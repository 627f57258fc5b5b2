using System;
using System.Windows.Threading;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Manages an 'ManualResetEvent'
    /// </summary>
    public static class EventHandling
    {
        #region Public functions

        /// <summary>
        /// Aborts the function 'WaitForEvent'
        /// </summary>
        public static void AbortWaiting()
        {
            // The event is manual-reset, so it stays set and aborts every later wait until
            // ResetAbortWaiting is called.
            m_SignalEvent_Terminate.Set();
        }

        /// <summary>
        /// Resets the event after 'AbortWaiting'
        /// </summary>
        public static void ResetAbortWaiting()
        {
            // Must be called before waiting again after an abort.
            m_SignalEvent_Terminate.Reset();
        }

        /// <summary>
        /// Waiting for an event under synchronous control
        /// </summary>
        /// <param name="eventHandle">Event to wait</param>
        /// <param name="timeout">Timeout for this function</param>
        /// <returns>True if event is triggered before the timeout</returns>
        public static bool WaitForEvent(EventWaitHandle eventHandle, TimeSpan timeout)
        {
            // Stays -1 if the wait never finishes; 0 means eventHandle fired first.
            int didWait = -1;
            DispatcherFrame frame = new DispatcherFrame();

            // The wait runs on a worker thread so the nested dispatcher frame keeps the UI
            // responsive.
            new Thread(() =>
            {
                // The order matters: index 0 is the awaited event and index 1 is the abort.
                var waitHandles = new EventWaitHandle[] { eventHandle, m_SignalEvent_Terminate };
                didWait = WaitHandle.WaitAny(waitHandles, timeout);

                // Ending the frame makes PushFrame return.
                frame.Continue = false;
                // Wakes the waiting dispatcher so PushFrame sees it (WPF's setter does this itself, Mono's does not).
                frame.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => { }));
            }).Start();

            // Blocks here while still pumping UI messages; it must be called on a dispatcher
            // thread.
            Dispatcher.PushFrame(frame);

            // Timeout (WaitTimeout) and abort (1) both return false.
            return didWait == 0;
        }
        #endregion
        #region private members

        // To break a bit wait event
        private static ManualResetEvent m_SignalEvent_Terminate = new ManualResetEvent(false);
        #endregion
    }
}
