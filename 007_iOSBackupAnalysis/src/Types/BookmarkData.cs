namespace TS.Foundation.Data.Bookmark
{
    /// <summary>
    /// A bookmark or bookmark folder; the customized backup stores a list of them in Bookmarks/Bookmarks.xml,
    /// where Key names a folder and Parent the folder an entry is in.
    /// </summary>
    public class BookmarkInfoWrapper
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Location { get; set; }
        public bool IsFolder { get; set; }
        public string Key { get; set; }
        public string Parent { get; set; }
    }
}
