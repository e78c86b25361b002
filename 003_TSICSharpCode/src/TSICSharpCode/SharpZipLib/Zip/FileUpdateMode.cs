namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines rules for updating zip entries.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>
		/// Perform updates safely ensuring the original zip is maintained unless the updates are complete.
		/// </summary>
		Safe,

		/// <summary>
		/// Perform updates to the original zip directly.  This option can result in loss of the original data.
		/// </summary>
		Direct,
	}
}
