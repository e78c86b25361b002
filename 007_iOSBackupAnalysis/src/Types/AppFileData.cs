namespace TS.Foundation.Data.AppFile
{
    public enum AppFileType
    {
        APP_FILE_PHOTO,
        APP_FILE_VIDEO,
        APP_FILE_DOC,
        APPFILE_MEDIA_FILE,
    }

    /// <summary>
    /// A file of an app found in the backup.
    /// </summary>
    public class AppFileInfo
    {
        public string AppDomainName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationIcon { get; set; }
        public string Title { get; set; }
        public string LocalPath { get; set; }
        public AppFileType FileType { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// An app's display name and icon, keyed by its bundle id.
    /// </summary>
    public class tagAppInfo
    {
        public string m_name;
        public string m_iconPath;
    }
}
