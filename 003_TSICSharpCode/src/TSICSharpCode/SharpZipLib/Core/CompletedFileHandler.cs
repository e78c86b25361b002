namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a file has been completed.
	/// </summary>
	public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
