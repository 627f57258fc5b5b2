namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Called when the user cancels the operation a wait screen is shown for.
	/// </summary>
	public delegate void NotifyWaitScreenAbort(object sender, string optionalFileTransferId);
}
