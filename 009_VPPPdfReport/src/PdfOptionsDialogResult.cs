namespace VPP_PdfReport
{
    /// <summary>
    /// The button the user closed the report options with.
    /// </summary>
    public enum PdfOptionsDialogResult
    {
        Create,
        Send,
        Cancel
    }
}
