using System;
using System.Collections.Generic;

namespace TS.Foundation.Data.Message
{
    /// <summary>
    /// Whether a message was sent from the device or received by it.
    /// </summary>
    public enum MessageType
    {
        Sent = 0,
        Received = 1,
    }

    /// <summary>
    /// What a message's content is; the two naming families used by the analyzers name the same kinds.
    /// </summary>
    public enum MessageContentType
    {
        ContentTypeString,
        MESSAGE_CONTENT_UNKNOWN,

        ContentTypePicture,
        MESSAGE_CONTENT_IMAGES = ContentTypePicture,

        ContentTypeMovie,
        MESSAGE_CONTENT_VIDEO = ContentTypeMovie,

        ContentTypeSoundClip,
        MESSAGE_CONTENT_VOICE = ContentTypeSoundClip,

        ContentTypeWord,
        MESSAGE_CONTENT_DOC = ContentTypeWord,

        ContentTypePpt,
        MESSAGE_CONTENT_PPT = ContentTypePpt,

        ContentTypeExcel,
        MESSAGE_CONTENT_XLS = ContentTypeExcel,

        ContentTypePdf,
        MESSAGE_CONTENT_PDF = ContentTypePdf,

        ContentTypeApple,
        MESSAGE_CONTENT_OTHERS = ContentTypeApple,
    }

    /// <summary>
    /// One conversation with its messages.
    /// </summary>
    public class MessageInfoWrapper
    {
        public string LocalAccount { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public List<MessageContentWrapper> Contents { get; set; }
    }

    /// <summary>
    /// One message: its text, or the path of its media.
    /// </summary>
    public class MessageContentWrapper
    {
        public string Content { get; set; }
        public MessageContentType ContentTypeFlag { get; set; }
        public DateTime Date { get; set; }
        public MessageType Type { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// A member of a Viber conversation.
    /// </summary>
    public class tagViberGroup
    {
        public string m_name;
        public string m_number;
    }
}
