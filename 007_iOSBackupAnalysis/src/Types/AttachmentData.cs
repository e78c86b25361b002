namespace TS.Foundation.Data.Attachment
{
    /// <summary>
    /// Kind of an attachment file, told by its extension (Module1.ParseAttachmentType).
    /// </summary>
    public enum AttachmentType
    {
        Unknown,
        Image,
        Video,
        Audio,
        Text,
        Word,
        PowerPoint,
        Excel,
        Pdf,
    }

    /// <summary>
    /// A note's content block as the native notes reader hands it out; only Module1.FreeNoteData names it.
    /// </summary>
    public struct NotesContentInfo
    {
    }
}
