using System.IO;

namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can dynamically provide
	/// multiple <see cref="Stream"/> instances
	/// on demand.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Returns a <see cref="Stream"/> for the Entry.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry"></see> to return a <see cref="Stream"/> for.</param>
		/// <param name="name">The name of the entry.</param>
		/// <returns>Returns a <see cref="Stream"/> for the passed entry.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
