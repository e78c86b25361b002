using System.IO;

namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can return only a single <see cref="Stream"/>.
	/// </summary>
	public interface IStaticDataSource
	{
		/// <summary>
		/// Gets a <see cref="Stream"/> suitable for reading.
		/// </summary>
		/// <returns>Returns a new <see cref="Stream"/> representing this instance.</returns>
		/// <remarks>Each <see cref="Stream"/> is considered unique and owned by the caller.
		/// It is up to the callers to dispose of this <see cref="Stream"/> correctly.</remarks>
		Stream GetSource();
	}
}
