namespace TSICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Defines methods for translating or manipulating names.
	/// </summary>
	public interface INameTransform
	{
		/// <summary>
		/// Given a name transform it.
		/// </summary>
		/// <param name="name">The name to transform.</param>
		/// <returns>
		/// The transformed name.
		/// </returns>
		string TransformFile(string name);

		/// <summary>
		/// Given a name, that resolves to a directory,
		/// transform it.
		/// </summary>
		/// <param name="name">The name to transform.</param>
		/// <returns>
		/// The transformed name.
		/// </returns>
		string TransformDirectory(string name);
	}
}
