// Stand-in for the Direct2D enumerations of Microsoft.WindowsAPICodePack.DirectX.Direct2D1,
// with only the members the callers use.
namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
    /// <summary>Whether a figure started in a geometry sink is filled or only stroked.</summary>
    public enum FigureBegin
    {
        Filled,
        Hollow
    }

    /// <summary>Whether a figure is closed back to its start point.</summary>
    public enum FigureEnd
    {
        Open
    }

    /// <summary>Options for drawing text.</summary>
    public enum DrawTextOptions
    {
        Clip
    }

    /// <summary>How the edges of primitives are smoothed.</summary>
    public enum AntiAliasMode
    {
        PerPrimitive
    }

    /// <summary>How the edges of text are smoothed.</summary>
    public enum TextAntiAliasMode
    {
        GrayScale,
        Aliased
    }

    /// <summary>How a bitmap is scaled when drawn.</summary>
    public enum BitmapInterpolationMode
    {
        Linear
    }

    /// <summary>Options for a render target compatible with another one.</summary>
    public enum CompatibleRenderTargetOptions
    {
        None
    }
}
