/*
 * Awaitable progress callbacks that take a percentage; the second also takes a message.
 */
using System.Threading.Tasks;

namespace VisuPress
{
    public delegate Task PercentProgressCallback(int percentProgressed);

    public delegate Task PercentProgressCallbackEx(string msg, int percentProgressed);
}
