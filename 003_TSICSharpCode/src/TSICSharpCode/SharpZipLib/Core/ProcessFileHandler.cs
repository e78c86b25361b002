using System;

namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a file has been found.
	/// </summary>
	public delegate void ProcessFileHandler(object sender, ScanEventArgs e);
}
