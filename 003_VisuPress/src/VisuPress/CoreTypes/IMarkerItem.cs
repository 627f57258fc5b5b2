/*
 * Contract for an item with a marker type, marker flag, frame index and label.
 */
namespace VisuPress.CoreTypes
{
    public interface IMarkerItem
    {
        MarkerType MarkerType { get; set; }

        bool IsMarker { get; set; }

        int FrameIndex { get; set; }

        string Label { get; set; }
    }
}
