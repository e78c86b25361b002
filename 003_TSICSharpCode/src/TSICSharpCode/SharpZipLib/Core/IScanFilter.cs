namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// A <see cref="IScanFilter">scan filter</see> that is no filter at all.
	/// </summary>
	public interface IScanFilter
	{
		/// <summary>
		/// Return true if the name matches the filter.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// true if the name matches the filter, false if it does not match.
		/// </returns>
		bool IsMatch(string name);
	}
}
