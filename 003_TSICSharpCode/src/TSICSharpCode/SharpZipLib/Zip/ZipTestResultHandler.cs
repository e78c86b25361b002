using System;

namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Delegate invoked during <see cref="ZipFile.TestArchive(bool, TestStrategy, ZipTestResultHandler)">ZipFile testing</see>.
	/// </summary>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
