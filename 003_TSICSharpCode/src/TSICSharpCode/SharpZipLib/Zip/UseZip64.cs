namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines whether Zip64 extensions are used when creating Zip files.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Zip64 extensions provide support for large files and more than 65535 entries in an archive.
	/// </para><para>
	/// In normal use the zip64 extensions would be applied as required, however
	/// some archive utilities may have trouble reading
	/// zip archives that use Zip64.  For this reason the use of zip64
	/// extensions can be completely disabled or forced.
	/// </para>
	/// </remarks>
	public enum UseZip64
	{
		/// <summary>
		/// Zip64 will not be forced on entries during processing.
		/// </summary>
		/// <remarks>An entry can have this overridden if required <see cref="ZipEntry.ForceZip64"></see></remarks>
		Off = 0,
		/// <summary>
		/// Zip64 should always be used.
		/// </summary>
		On = 1,
		/// <summary>
		/// #ZipLib will use Zip64 extensions if required.  This determination is made per entry.
		/// </summary>
		Dynamic = 2,
	}
}
