using System;

namespace TS.Foundation.Data
{
    /// <summary>
    /// One voice memo recording; LocalPath is its audio file in the backup.
    /// </summary>
    public class VoiceMemoInfoWrapper
    {
        public DateTime Date { get; set; }
        public long Duration { get; set; }
        public string Label { get; set; }
        public string LocalPath { get; set; }
    }
}
