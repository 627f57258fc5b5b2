namespace VPP_CamExport
{
  /// <summary>
  /// The button the user closed the export dialog with.
  /// </summary>
  public enum PdfOptionsDialogResult
  {
    None,
    Create,
    Send,
    Store,
    Cancel
  }
}
