namespace iOSBackupAnalysis
{
    /// <summary>
    /// Format of a backup's file index: Manifest.mbdb before iOS 10, Manifest.db from iOS 10.
    /// </summary>
    public enum tagMbdbVersion
    {
        TAG_MBDB_VERSION_IOS9,
        TAG_MBDB_VERSION_IOS10,
    }

    /// <summary>
    /// Reads a backup's file index and hands every entry to a callback.
    /// </summary>
    public interface IDecodeMbdb
    {
        void decode(string fn, IMbdbDecodeCallback callback);
        void stopDecode();
    }

    /// <summary>
    /// Receives each file index entry; a non-zero return stops the decoding.
    /// </summary>
    public interface IMbdbDecodeCallback
    {
        int OnMbdbDecode(ulong process, ulong total, string domain, string path);
    }
}
