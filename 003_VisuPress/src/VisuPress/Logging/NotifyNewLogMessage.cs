/*
 * Callback signature that receives each log message text with its severity and returns an
 * awaitable Task.
 */
using System.Threading.Tasks;

namespace VisuPress.Logging
{
  public delegate Task NotifyNewLogMessage(string strEntryMessage, LogLevel eLogLevel);
}
