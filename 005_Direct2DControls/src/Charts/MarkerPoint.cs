/*
 * Plain data holders with settable properties and no logic: a single marker at one data index, and
 * a marked range between two indices, each with its own label, tooltip, color and font.
 */
using System;
using System.Windows.Media;

namespace Direct2D.Controls.Charts
{
    #region Marker classes
    public class MarkerPoint
    {
        public Guid Id { get; set; }
        public bool DoRender { get; set; }
        public String Label { get; set; }
        public String ToolTip { get; set; }
        public int Index { get; set; }
        public Color Color { get; set; }
        public float Thickness { get; set; }
        public String FontFamily { get; set; }
        public int FontSize { get; set; }
    }

    /// <summary>
    /// StartIndex and EndIndex give the range, and StartMarkerId and EndMarkerId are Guids of the
    /// same type as MarkerPoint.Id.
    /// </summary>
    public class MarkerArea
    {
        public Guid StartMarkerId { get; set; }
        public Guid EndMarkerId { get; set; }
        public bool DoRender { get; set; }
        public String Label { get; set; }
        public String ToolTip { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public Color Color { get; set; }
        public String FontFamily { get; set; }
        public int FontSize { get; set; }
    }
    #endregion Marker classes
}
