/*
 * Builds an ITaggedData from a tag and a slice of a byte array.
 */
namespace TSICSharpCode.SharpZipLib.Zip
{
	interface ITaggedDataFactory
	{
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
