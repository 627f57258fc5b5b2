namespace Direct2D.Controls.Charts
{
    /// <summary>
    /// How a chart follows the current frame: the whole record at once (Complete), a window that
    /// jumps to the page of the frame (Step, BrushBuffered), a window centred on the frame (Scope)
    /// or a window that ends at the frame (Strip).
    /// </summary>
    public enum ChartUpdateMode
    {
        Complete = 0,
        Step,
        Scope,
        Strip,
        BrushBuffered
    }
}
