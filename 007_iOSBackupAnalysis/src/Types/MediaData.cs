/*
 * Data holders for a backup's music and video library. An item lists the playlists it is in, and a
 * playlist lists its items, so the two can refer to each other. A serializer that follows both
 * lists meets a loop.
 */
using System.Collections.Generic;

namespace TS.Foundation.Data.Media
{
    public enum DeviceMediaType
    {
        Music,
        Video,
    }

    public class DeviceMediaItem
    {
        public long Id { get; set; }
        public string FilePath { get; set; }
        public string Title { get; set; }
        public long FileSize { get; set; }
        public double TimeLen { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public DeviceMediaType MediaType { get; set; }
        public string FileExtend { get; set; }
        public List<DeviceMediaPlaylist> Playlists { get; set; }
    }

    public class DeviceMediaPlaylist
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Index { get; set; }
        public int Total { get; set; }
        public List<DeviceMediaItem> Medias { get; set; }
    }
}
