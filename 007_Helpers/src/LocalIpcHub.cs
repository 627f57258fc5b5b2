using System;



using System.Windows;

using System.ServiceModel;

using VisuPress.Logging;
using System.Threading;


namespace Helpers
{
    public class LocalIpcHub<TServiceInterface, TCallbackInterface, TServiceImpl> : IDisposable
        where TServiceInterface : class
        where TCallbackInterface : class
        where TServiceImpl : TServiceInterface
    {
        private string m_PipeName;

        /// <summary>
        /// Null unless the constructor was asked to act as server with a service instance;
        /// m_Factory and m_Proxy stay null until Connect.
        /// </summary>
        private ServiceHost m_Host;
        private DuplexChannelFactory<TServiceInterface> m_Factory;

        private TServiceInterface m_Proxy;
        public TServiceInterface Proxy
        {
            get => m_Proxy;
        }

        public LocalIpcHub(string pipeName, bool asServer, TServiceImpl serviceInstance)
        {
            m_PipeName = pipeName;

            if (asServer && serviceInstance != null)
            {
                // Hosting an existing instance serves every client from that one object, and WCF
                // requires such a service type to be configured for single-instance mode.
                m_Host = new ServiceHost(serviceInstance, new Uri($"net.pipe://localhost/{m_PipeName}"));
                m_Host.AddServiceEndpoint(typeof(TServiceInterface), new NetNamedPipeBinding(), "");
                m_Host.Open();
            }
        }

        /// <summary>
        /// Creates the client channel; the callback object receives server-to-client calls through
        /// the InstanceContext, and both timeouts are in milliseconds.
        /// </summary>
        public void Connect(string pipeName, TCallbackInterface callback, int sendTimeoutInMS = 5000, int ReceivedTimeoutInMS = 15000)
        {
            // Both limits are 10 MB, and the buffer size must not be smaller than the maximum
            // message size on a buffered binding; the reader quotas let arrays (raw pixels) of that
            // size through. Only the client binding sets them, while the host uses the binding
            // defaults.
            long maxMsgSize = 1024 * 1024 * 10;
            int bufferSize = 1024 * 1024 * 10;
            var binding = new NetNamedPipeBinding
            {
                SendTimeout = TimeSpan.FromMilliseconds(sendTimeoutInMS),
                ReceiveTimeout = TimeSpan.FromMilliseconds(ReceivedTimeoutInMS),
                MaxReceivedMessageSize = maxMsgSize, // 10 MB
                MaxBufferSize = bufferSize,
                ReaderQuotas = { MaxArrayLength = bufferSize }
            };

            var address = new EndpointAddress($"net.pipe://localhost/{pipeName}");
            var context = new InstanceContext(callback);
            m_Factory = new DuplexChannelFactory<TServiceInterface>(context, binding, address);
            // The channel is created but not opened; WCF opens it on the first call.
            m_Proxy = m_Factory.CreateChannel();
        }

        /// <summary>
        /// True only while the proxy channel is Opened, so it is false before the first call or an
        /// explicit Open, after a fault or close, and when Connect was never called.
        /// </summary>
        public bool IsReadytoSend()
        {
            return (m_Proxy as ICommunicationObject)?.State == CommunicationState.Opened;
        }

        /// <summary>
        /// Tears everything down without waiting for pending calls; each part is aborted in its own
        /// try so one failure does not skip the rest.
        /// </summary>
        public void Abort()
        {
            if (m_Proxy != null && m_Proxy is ICommunicationObject comm)
            {
                try { ((ICommunicationObject)m_Proxy)?.Abort(); }
                catch (Exception ex) { Logger.LogException("Abort(): Abort proxy of LocalIpcHub failed unexpected!", ex);  }
            }
            try { m_Factory?.Abort(); }
            catch (Exception ex) { Logger.LogException("Abort(): Abort channel factory of LocalIpcHub failed unexpected!", ex); }
            try { m_Host?.Abort(); }
            catch (TimeoutException ex) { Logger.LogException("Abort(): Abort host of LocalIpcHub failed unexpected!", ex); }
            catch (CommunicationException ex) { Logger.LogException("Abort(): Abort host of LocalIpcHub failed unexpected!", ex); }
            catch (Exception ex) { Logger.LogException("Abort(): Abort host of LocalIpcHub failed unexpected!", ex); }
        }

        public void Close()
        {
            
            if (m_Proxy != null && m_Proxy is ICommunicationObject comm)
            {
                // Close waits for a graceful shutdown within the timeouts; on failure the part is
                // aborted so its resources are still released.
                try { ((ICommunicationObject)m_Proxy)?.Close(); }
                catch (Exception ex) {
                    
                    ((ICommunicationObject)m_Proxy)?.Abort();
                    Logger.LogException("Dispose(): Disposing proxy of LocalIpcHub failed unexpected!", ex); }
            }
            try { m_Factory?.Close(); }
            catch (Exception ex) {
                m_Factory?.Abort();
                Logger.LogException("Dispose(): Disposing channel factory o8f LocalIpcHub failed unexpected!", ex); }
            try { m_Host?.Close(); Thread.Sleep(100); }
            catch (TimeoutException ex) {
                m_Host.Abort();
                Logger.LogException("Dispose(): Disposing host of LocalIpcHub failed unexpected!", ex); }
            catch (CommunicationException ex) {
                m_Host.Abort();
                Logger.LogException("Dispose(): Disposing host of LocalIpcHub failed unexpected!", ex); }
            catch (Exception ex) {
                m_Host?.Abort();
                Logger.LogException("Dispose(): Disposing host of LocalIpcHub failed unexpected!", ex); }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
