using System;

namespace TS.Foundation.Data.Message
{
    /// <summary>
    /// A media file of a chat app's message (WhatsApp, Kik): where the backup holds it, and its chat.
    /// </summary>
    public class ChatAttachmentInfo
    {
        public string Title { get; set; }
        public string LocalPath { get; set; }
        public string ThumbPath { get; set; }
        public MessageContentType ContentType { get; set; }
        public MessageType Type { get; set; }
        public DateTime Date { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public string LocalAccount { get; set; }
    }
}
