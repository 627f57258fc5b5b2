/*
 * Marks an object as changed or unchanged through one read-write flag.
 */
namespace VisuPress
{
    public interface IDirtyFlag
    {
        bool IsDirty { get; set; }
    }
}
