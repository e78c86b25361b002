namespace TSICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The encryption method to use.
	/// </summary>
	public enum ZipEncryptionMethod
	{
		/// <summary>
		/// No encryption - Default.
		/// </summary>
		None = 0,
		/// <summary>
		/// Encrypted using PKZIP 2.0 or 'classic' encryption.
		/// </summary>
		ZipCrypto = 1,
		/// <summary>
		/// Encrypted using 128 bit AES.
		/// </summary>
		AES128 = 2,
		/// <summary>
		/// Encyrpted using 256 bit AES.
		/// </summary>
		AES256 = 3,
	}
}
