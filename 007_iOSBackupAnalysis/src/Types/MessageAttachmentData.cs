using System;
using TS.Foundation.Data.Attachment;

namespace TS.Foundation.Data
{
    /// <summary>
    /// One file attached to a message.
    /// </summary>
    public class MessageAttachmentInfoWrapper
    {
        public DateTime Date { get; set; }
        public string FileName { get; set; }
        public AttachmentType Type { get; set; }
        /// <summary>Where the backup stores the file.</summary>
        public string Path { get; set; }
    }
}
