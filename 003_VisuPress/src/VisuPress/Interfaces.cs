/*
 * Four cloning contracts, typed by the interface or by the method, synchronous or awaitable; one
 * awaitable form requires a parameterless constructor.
 */
using System;
using System.Threading.Tasks;

namespace VisuPress
{
    public interface ICloneableAsync<T>
    {
        Task<T> Clone();
    }

    public interface ICloneableT
    {
        T Clone<T>();
    }

    public interface ICloneableTAsync
    {
        Task<T> Clone<T>() where T : new();
    }

    public interface ICloneable<T>
    {
        T Clone();
    }
}
