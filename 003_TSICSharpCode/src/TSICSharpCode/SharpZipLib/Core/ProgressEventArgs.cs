using System;

namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when progress information is available.
	/// </summary>
	public delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
