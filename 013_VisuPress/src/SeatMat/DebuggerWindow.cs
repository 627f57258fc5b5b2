/*
 * Opens a non-modal window with a read-only monospace text box and appends one line for each
 * transaction event of the page's connection manager. The constructor subscribes, shows the window
 * and unsubscribes again when it closes. While logging is paused, events are dropped rather than
 * queued.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FtdiCommunication;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Hardware logging console of the seat-mat page: lists the events the connected devices
    /// report (the page subscribes them before it opens the console). Logging can be paused,
    /// e.g. while a dialog is open.
    /// </summary>
    public class DebuggerWindow : Window
    {
        private readonly ConnectionManagerFtdiBase m_ConnectionManager;
        private readonly TextBox m_LogTextBox = new TextBox()
        {
            IsReadOnly = true,
            TextWrapping = TextWrapping.NoWrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new System.Windows.Media.FontFamily("Consolas")
        };

        public DebuggerWindow(Measurement page)
        {
            Title = "Hardware logging console";
            Width = 640;
            Height = 400;
            Owner = Application.Current?.MainWindow;
            Content = m_LogTextBox;
            // The as cast yields null for other manager types; the window then still opens but
            // never logs anything.
            m_ConnectionManager = page.CurrentConnectionManager as ConnectionManagerFtdiBase;
            if (m_ConnectionManager != null)
                m_ConnectionManager.OnEventTransaction += ConnectionManager_OnEventTransaction;
            // Detaching on close stops the manager from holding on to the closed window and
            // appending to its text box.
            Closed += (s, e) =>
            {
                if (m_ConnectionManager != null)
                    m_ConnectionManager.OnEventTransaction -= ConnectionManager_OnEventTransaction;
            };
            Show();
        }

        /// <summary>
        /// While paused, reported events are not listed.
        /// </summary>
        public bool IsLoggingPaused { get; private set; } = false;

        public void PauseLogging()
        {
            IsLoggingPaused = true;
        }

        public void ContinueLogging()
        {
            IsLoggingPaused = false;
        }

        private Task ConnectionManager_OnEventTransaction(object sender, TransactionEvent evtTransaction)
        {
            // Events that arrive while paused are lost; ContinueLogging does not bring them back.
            if (IsLoggingPaused || evtTransaction == null)
                return Task.CompletedTask;
            // The timestamp is taken when the event arrives, before the hop to the UI thread,
            // giving for example "14:03:07.250  " followed by the descriptor.
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + "  " + evtTransaction.Descriptor + Environment.NewLine;
            // Returning the dispatcher task lets the caller await the append.
            return Dispatcher.InvokeAsync(() =>
            {
                m_LogTextBox.AppendText(line);
                m_LogTextBox.ScrollToEnd();
            }).Task;
        }
    }
}
