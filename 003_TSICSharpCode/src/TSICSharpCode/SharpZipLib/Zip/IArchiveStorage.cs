using System;
using System.IO;

namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines internal values for Archive storage.
	/// </summary>
	public interface IArchiveStorage
	{
		/// <summary>
		/// Get a value indicating how updates to this archive should be performed.
		/// </summary>
		FileUpdateMode UpdateMode {get;}

		/// <summary>
		/// Get a temporary output stream.
		/// </summary>
		/// <returns>The temporary output stream.</returns>
		Stream GetTemporaryOutput();

		/// <summary>
		/// Convert a temporary output stream to a final stream.
		/// </summary>
		/// <returns>The resulting final archive <see cref="Stream"/>.</returns>
		Stream ConvertTemporaryToFinal();

		/// <summary>
		/// Make a temporary copy of the original stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to copy.</param>
		/// <returns>Returns a temporary output <see cref="Stream"/> that is a copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);

		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The original source stream.</param>
		/// <returns>Returns a stream suitable for direct updating.</returns>
		/// <remarks>If this is impossible use <see cref="MakeTemporaryCopy"/> instead.</remarks>
		Stream OpenForDirectUpdate(Stream stream);

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		void Dispose();
	}
}
