/*
 * Contract for a plugin backed by a data server, with one asynchronous connection check.
 */
using System.Threading.Tasks;
using VisuPress.Serializing;

namespace VisuPressPlugins
{
    public interface IDataServerPlugin : IVisuPressPlugin
    {
        Task<bool> CheckDataServerConnection();
    }
}
