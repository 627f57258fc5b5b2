using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace FtdiCommunication
{
    /// <summary>
    /// Holds replies that arrived before or while their request waits, and hands them out by
    /// message id.
    /// </summary>
    public class AsyncTransactionHandler
    {
        bool m_bDebug = false;

        private Object m_lockAsync;
        private readonly List<ResponseInfo> m_listResponses;
        /// <summary>
        /// Tell the async information that the a response has been received and processed. 
        /// </summary>
        /// <param name="response"></param>
        public void ResponseReceived(TransactionResponse response)
        {
            lock(m_lockAsync)
            {
                // The reply is queued before the handle is signalled, so a woken waiter always
                // finds it in the list.
                m_listResponses.Add(new ResponseInfo(response));

                EventWaitHandle hand;
                // If no handle with this name exists, nobody is waiting yet. The reply stays
                // queued until a wait or CleanUp finds it.
                if(EventWaitHandle.TryOpenExisting(response.EventWaitHandleName, out hand))
                {
                    using (hand)
                    {
                        hand.Set();
                    }
                }

                
            }
        }

        /// <summary>
        /// Blocks the current thread until the response or a timeout. 
        /// The response has to be retrieved from the class transaction data/messages/streaming receivers.
        /// </summary>
        /// <param name="request"> The request whose response is awaited </param>
        /// <param name="responseTimeoutInMs"></param>
        /// <returns></returns>
        public TransactionResponse WaitForResponse(TransactionRequest request, int responseTimeoutInMs = 0)
        {
            // Zero means use the per-command timeout. A command without an entry waits 5000 ms.
            if(responseTimeoutInMs == 0)
            {
                if(!CommunicationBase.TIMEOUTS.TryGetValue(request.Command, out responseTimeoutInMs))
                {
                    responseTimeoutInMs = 5000;
                }
            }
            
            // The reset clears a stale signal from earlier use of the handle. A reply that arrived
            // before the reset is found in the list, and then the wait is skipped.
            request.ResponseReceivedWaitEventHandle.Reset();

            bool bQueued;
            lock (m_lockAsync)
            {
                bQueued = m_listResponses.Exists(item => item.Response.MessageId == request.MessageId);
            }

            bool bEvtRtn = bQueued || Helpers.EventHandling.WaitForEvent(request.ResponseReceivedWaitEventHandle, TimeSpan.FromMilliseconds(responseTimeoutInMs));

            lock (m_lockAsync)
            {
                if (m_listResponses.Count > 0)
                {
                    // The wait result is ignored. The list is checked even after a timeout, so a
                    // late reply is still returned, and null means none has arrived.
                    int nResponseIndex = m_listResponses.FindIndex(item => item.Response.MessageId == request.MessageId);
                    if (nResponseIndex >= 0)
                    {
                        ResponseInfo info = m_listResponses[nResponseIndex];
                        info.Watch.Stop();
                        m_listResponses.RemoveAt(nResponseIndex);
                        // Links the reply to its request before it leaves the handler.
                        info.Response.Request = request;
                        return info.Response;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Cleanup the timed out responses, maybe to a max queue length
        /// </summary>
        public void CleanUp()
        {
            lock (m_lockAsync)
            {
                int nCleaned = 0;
                // Iterates backwards so that RemoveAt does not shift entries not yet visited.
                for (int i = m_listResponses.Count - 1; i >= 0; --i)
                {
                    ResponseInfo info = m_listResponses[i];

                    // Timeout in ms
                    int nTimeout_ms;
                    if (!CommunicationBase.TIMEOUTS.TryGetValue(info.Response.Command, out nTimeout_ms))
                    {
                        nTimeout_ms = 5000;
                    }

                    // Get elapsed
                    long nRcvdAge_ms = info.Watch.ElapsedMilliseconds;

                    // A timeout of zero or less drops the entry on the first cleanup. Age is
                    // counted from when the reply was queued.
                    bool bRemove = nTimeout_ms <= 0 || nRcvdAge_ms >= nTimeout_ms;
                    if (!bRemove)
                    {
                        continue;
                    }

                    info.Watch.Stop();
                    m_listResponses.RemoveAt(i);
                    ++nCleaned;
                }
            }
        }

        public void Clear()
        {
            lock(m_lockAsync)
            {
                foreach (ResponseInfo item in m_listResponses)
                {
                    item.Watch.Stop();
                }
                m_listResponses.Clear();
            }
        }

        public int Count
        {
            get
            {
                lock (m_lockAsync)
                {
                    return m_listResponses.Count;
                }
            }
        }



        public AsyncTransactionHandler()
        {
            m_lockAsync = new object();
            m_listResponses = new List<ResponseInfo>();
        }








        private sealed class ResponseInfo
        {
            public TransactionResponse Response { get; private set; }
            public Stopwatch Watch { get; private set; }
            public ResponseInfo(TransactionResponse response)
            {
                Response = response ?? throw new ArgumentNullException(nameof(response));
                Watch = Stopwatch.StartNew();
            }
        }
    }
}
