using System;
using System.Collections.Generic;
using TS.Foundation.Data.Attachment;

namespace TS.Foundation.Data.Note
{
    /// <summary>
    /// One note with the attachments its text refers to; dates are UTC.
    /// </summary>
    public class NoteInfoWrapper
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsPasswordProtected { get; set; }
        public string Account { get; set; }
        public List<NoteAttachmentInfoWrapper> Attachments { get; set; }
    }

    /// <summary>
    /// A note attachment; LocalPath is its file in the backup.
    /// </summary>
    public class NoteAttachmentInfoWrapper
    {
        public string Identifier { get; set; }
        public string FileName { get; set; }
        public string TypeUti { get; set; }
        public AttachmentType Type { get; set; }
        public DateTime Date { get; set; }
        public string LocalPath { get; set; }
    }
}
