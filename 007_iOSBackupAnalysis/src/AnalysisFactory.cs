/*
 * Picks the parser object for one restore category and later releases it. CreateAnalsysiObj maps a
 * RestoreOptionType to a new analysis instance. For contacts, bookmarks and photos it chooses
 * between two parsers, depending on whether the backup is an iTunes one. It returns null for
 * categories it has no parser for. ReleaseAnalysisObj disposes a parser when that parser
 * implements IDisposable, and the factory itself keeps no state between the two calls.
 */
using System;
using TS.Foundation;
using TS.Foundation.Data.Restore;

public class AnalysisFactory
{
    /// <summary>
    /// Returns a fresh instance on every call, so two calls for the same type never share parser
    /// state. The result is typed IBackupData, and BackupAnalysisPoolImpl casts it to
    /// DataAnalysisBase.
    /// </summary>
    public static IBackupData CreateAnalsysiObj(RestoreOptionType type, bool isiTunesBackup)
	{
        // Stays null for MMS, CameraRoll, PhotoAlbum, Memos, Mails, App and the other cases with
        // an empty body, and for any enum value with no case at all. A null return therefore means
        // the category has no parser here.
        IBackupData analysisObj=null;
        switch (type)
        {
            case RestoreOptionType.AddrBook:
                // The flag picks between the parser for the iTunes layout and the TS backup
                // parser; the same split appears for Bookmark and Photo below.
                if (isiTunesBackup)
                   analysisObj = new ContactAnalysis();
                else
                    analysisObj = new TSContactBackupAnalysis();
                break;
            case RestoreOptionType.SMS:
                analysisObj = new MessageAnalysis();
                break;
            case RestoreOptionType.MMS:
                break;
            case RestoreOptionType.MMSAttachments:
                analysisObj = new MessageAttachmentAnalysis();
                break;
            case RestoreOptionType.CameraRoll:
                break;
            case RestoreOptionType.PhotoAlbum:
                break;
            case RestoreOptionType.PhotoSync:
                break;
            case RestoreOptionType.CallHistory:
                analysisObj = new CallAnalysis();
                break;
            case RestoreOptionType.Memos:
                break;
            case RestoreOptionType.MemosVoice:
                break;
            case RestoreOptionType.WiFi:
                break;
            case RestoreOptionType.Account:
                break;
            case RestoreOptionType.AppData:
                break;
            case RestoreOptionType.VPN:
                break;
            case RestoreOptionType.App:
                break;
            case RestoreOptionType.Notes:
                analysisObj = new NotesAnalysis();
                break;
            case RestoreOptionType.Mails:
                break;
            case RestoreOptionType.MallAttachments:
                break;
            case RestoreOptionType.NotesAttachment:
                analysisObj = new NotesAttachmentAnalysis();
                break;
            case RestoreOptionType.Calendar:
                analysisObj = new CalendarAnalysis();
                break;
            case RestoreOptionType.Reminder:
                analysisObj = new ReminderAnalysis();
                break;
            case RestoreOptionType.VoiceMail:
                analysisObj = new VoiceMailAnalysis();
                break;
            case RestoreOptionType.Bookmark:
                if (isiTunesBackup)
                    analysisObj = new SafariAnalysis();
                else
                    analysisObj = new TSBookmarksBackupAnalysis();
                break;
            case RestoreOptionType.Photo:
                if (isiTunesBackup)
                    analysisObj = new PhotoAlbumAnalysis();
                else
                    analysisObj = new TSPhotoBackupAnalysis();
                break;
            // Music and Video share one class. The type passed in decides which media folder
            // TSMediaAnalysis joins file names under, Music or Videos.
            case RestoreOptionType.Music:
                analysisObj = new TSMediaAnalysis(type);
                break;
            case RestoreOptionType.Video:
                analysisObj = new TSMediaAnalysis(type);
                break;
            case RestoreOptionType.VoiceMemo:
                analysisObj = new VoiceMemoAnalysis();
                break;
            case RestoreOptionType.AppPhoto:
                analysisObj = new AppPhotoAnalysis();
                break;
            case RestoreOptionType.AppVideo:
                analysisObj = new AppVideoAnalysis();
                break;
            case RestoreOptionType.AppDocment:
                analysisObj = new AppDocmentAnalysis();
                break;
            case RestoreOptionType.Whatsapp:
                analysisObj = new WhatsappAnalysis();
                break;
            case RestoreOptionType.WhatsappMsgAttachment:
                analysisObj = new WhatsappMsgAttachmentAnalysis();
                break;
            case RestoreOptionType.KIK:
                analysisObj = new KikMsgAnalysis();
                break;
            case RestoreOptionType.KIKAttachment:
                analysisObj = new KikAttachmentAnalysis();
                break;
            case RestoreOptionType.VIBER:
                analysisObj = new ViberMsgAnalysis();
                break;
            case RestoreOptionType.VIBERAttachment:
                analysisObj = new ViberAttachmentAnalysis();
                break;
            case RestoreOptionType.TANGO:
                analysisObj = new TangoAnalysis();
                break;
        }

        return analysisObj;
	}

    public static void ReleaseAnalysisObj(IBackupData obj)
    {
        // A null parser, as CreateAnalsysiObj returns for unsupported categories, is accepted and
        // ignored.
        if (null == obj)
        {
            return;
        }
        // Parsers that do not implement IDisposable need no release and are left as they are.
        IDisposable analysisObj = obj as IDisposable;
        if (null != analysisObj)
        {
            analysisObj.Dispose();
        }
    }
}
