/*
 * Categories of data in a backup, several of which have more than one name. Each member without an
 * explicit value is one more than the member before it. So an alias takes its category's value,
 * and the next category continues from there: AddrBook and its three aliases are 0, SMS and its
 * aliases are 1, MMS is 2, and MMSAttachments is 3.
 */
namespace TS.Foundation.Data.Restore
{
    /// <summary>
    /// Data categories of a backup. The names of one category are equal values, so the pool, which keys
    /// progress by the requested name, and each analyzer, which reports under its own name, agree.
    /// </summary>
    public enum RestoreOptionType
    {
        /// <summary>
        /// Because aliases share a value, a switch can have only one case per category. ToString of
        /// such a value may give any of its names.
        /// </summary>
        AddrBook,
        IOS_DATA_CONTACTS = AddrBook,
        ContactInfo = AddrBook,
        RO_Contact = AddrBook,

        SMS,
        AllMessage = SMS,
        IOS_DATA_MMS = SMS,

        MMS,

        MMSAttachments,
        Attachment = MMSAttachments,

        CameraRoll,
        PhotoAlbum,
        PhotoSync,

        CallHistory,
        CallInfo = CallHistory,

        Memos,
        MemosVoice,
        WiFi,
        Account,
        AppData,
        VPN,
        App,

        Notes,
        RO_NotesDetail = Notes,

        Mails,
        MallAttachments,

        NotesAttachment,
        RO_Attachment = NotesAttachment,

        Calendar,
        RO_Calendar = Calendar,

        Reminder,
        RO_Reminder = Reminder,

        VoiceMail,
        RO_VoiceMail = VoiceMail,
        IOS_DATA_VOICEMAIL = VoiceMail,

        Bookmark,
        RO_Bookmark = Bookmark,
        RO_Safari = Bookmark,
        IOS_DATA_BOOKMARK = Bookmark,

        Photo,
        RO_PhotoAlbum = Photo,
        IOS_DATA_PHOTO = Photo,

        Music,
        Video,

        VoiceMemo,
        RO_VoiceMemo = VoiceMemo,

        AppPhoto,
        RO_APP_PHOTO = AppPhoto,

        AppVideo,
        RO_APP_VIDEO = AppVideo,

        AppDocment,
        RO_APP_FILE = AppDocment,

        Whatsapp,
        RESTORE_OPTIONS_WHATSAPP_MSG = Whatsapp,

        WhatsappMsgAttachment,
        RESTORE_OPTIONS_WHATSAPPMSG_FILE = WhatsappMsgAttachment,

        KIK,
        RESTORE_OPTIONS_KIK_MSG = KIK,

        KIKAttachment,
        RESTORE_OPTIONS_KIK_FILE = KIKAttachment,

        VIBER,
        RESTORE_OPTIONS_VIBERMSG = VIBER,

        VIBERAttachment,
        RESTORE_OPTIONS_VIBER_FILE = VIBERAttachment,

        TANGO,
        RESTORE_OPTIONS_TANGO_MSG = TANGO,

        /// <summary>
        /// These trailing members have no aliases. Adding or moving a member anywhere above shifts
        /// the values of every member after it.
        /// </summary>
        IOS_DATA_WECHAT,
        IOS_DATA_CHATROOM_CONTACT,
        IOS_DATA_MPPASSWD,
        IOS_DATA_APPLICATION,
        DATA_COLLECT_DEVICEINFO,
        IOS_DATA_OWC,
    }
}
