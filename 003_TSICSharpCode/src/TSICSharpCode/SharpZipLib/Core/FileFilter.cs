using System;

namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a file cannot be operated on due to an error.
	/// </summary>
	public delegate void FileFailureHandler(object sender, 
		                 ScanFailureEventArgs e);
}
