/*
 * Maps each data category to the backup files that its analyzer reads. Fixed device files go
 * through GetDeviceFileName, which passes a domain and device path through
 * DeviceFileName2BackupName and then GetFullFileName. Files whose names are only partly fixed are
 * found by FindInFileIndex: it decodes the backup's file index with a FileIndexFinder, which
 * collects the accepted domain and path pairs, and then maps each pair the same way. Some
 * categories instead use files directly under m_strBackupPath, either always or when IsCustomized
 * holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TS.Foundation.Data.Restore;

namespace iOSBackupAnalysis
{
    public partial class BackupAnalysisUtilImpl
    {
        /// <summary>
        /// 得到参与分析的文件名列表: the full paths in the backup of the file(s) that the category's analyzer reads.
        /// </summary>
        public virtual List<string> GetAnalysisFileName(RestoreOptionType type)
        {
            Parse();
            // Categories with no case below, such as MMS, WiFi or Mails, return this list empty,
            // not null.
            var flist = new List<string>();

            // An alias has its category's value, so it reaches the same case: asking for
            // RO_Contact runs the AddrBook case.
            switch (type)
            {
                case RestoreOptionType.AddrBook:
                    // When IsCustomized holds, the file is Contacts/Contacts.xml under the backup
                    // folder instead of the device's address book database.
                    flist.Add(IsCustomized(type)
                        ? Path.Combine(m_strBackupPath, "Contacts", "Contacts.xml")
                        : GetDeviceFileName("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb"));
                    break;
                // Messages and their attachments are both read from the one sms.db.
                case RestoreOptionType.SMS:
                case RestoreOptionType.MMSAttachments:
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/SMS/sms.db"));
                    break;
                // Both call history databases are listed, the HomeDomain one first.
                case RestoreOptionType.CallHistory:
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata"));
                    flist.Add(GetDeviceFileName("WirelessDomain", "Library/CallHistory/call_history.db"));
                    break;
                // The group container's NoteStore.sqlite comes first, then notes.sqlite from
                // HomeDomain. Attachments below use only NoteStore.sqlite.
                case RestoreOptionType.Notes:
                    flist.Add(GetDeviceFileName("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite"));
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/Notes/notes.sqlite"));
                    break;
                case RestoreOptionType.NotesAttachment:
                    flist.Add(GetDeviceFileName("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite"));
                    break;
                case RestoreOptionType.Calendar:
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/Calendar/Calendar.sqlitedb"));
                    break;
                case RestoreOptionType.Reminder:
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/Calendar/Calendar.sqlitedb"));
                    // Besides Calendar.sqlitedb, every Container_v1/Stores/Data-*.sqlite in the
                    // reminders group matches, because only the prefix and suffix are fixed here.
                    flist.AddRange(FindInFileIndex((domain, path) => "AppDomainGroup-group.com.apple.reminders" == domain
                        && path.StartsWith("Container_v1/Stores/Data-") && path.EndsWith(".sqlite")));
                    break;
                case RestoreOptionType.VoiceMail:
                    flist.Add(GetDeviceFileName("HomeDomain", "Library/Voicemail/voicemail.db"));
                    break;
                case RestoreOptionType.VoiceMemo:
                    flist.Add(GetDeviceFileName("AppDomainGroup-group.com.apple.VoiceMemos.shared", "Recordings/CloudRecordings.db"));
                    flist.Add(GetDeviceFileName("MediaDomain", "Media/Recordings/Recordings.db"));
                    break;
                case RestoreOptionType.Bookmark:
                    flist.Add(IsCustomized(type)
                        ? Path.Combine(m_strBackupPath, "Bookmarks", "Bookmarks.xml")
                        : GetDeviceFileName("HomeDomain", "Library/Safari/Bookmarks.db"));
                    break;
                case RestoreOptionType.Photo:
                    flist.Add(IsCustomized(type)
                        ? Path.Combine(m_strBackupPath, "ts_photo.db")
                        : GetDeviceFileName("CameraRollDomain", "Media/PhotoData/Photos.sqlite"));
                    break;
                // Music and Video always use fixed files under the backup folder, not the device
                // file mapping.
                case RestoreOptionType.Music:
                    flist.Add(Path.Combine(m_strBackupPath, "ts_music.db"));
                    break;
                case RestoreOptionType.Video:
                    flist.Add(Path.Combine(m_strBackupPath, "ts_video.db"));
                    break;
                case RestoreOptionType.AppPhoto:
                case RestoreOptionType.AppVideo:
                case RestoreOptionType.AppDocment:
                case RestoreOptionType.VIBERAttachment:
                    // For these categories the input is the file index itself.
                    flist.Add(GetFileIndexName());
                    break;
                case RestoreOptionType.Whatsapp:
                case RestoreOptionType.WhatsappMsgAttachment:
                    flist.Add(GetDeviceFileName("AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "ChatStorage.sqlite"));
                    break;
                case RestoreOptionType.KIK:
                case RestoreOptionType.KIKAttachment:
                    // Newer versions keep one database per account in the app group, at
                    // cores/private/<account>/kik.sqlite; older ones one in the app's own domain.
                    flist.AddRange(FindInFileIndex((domain, path) => ("AppDomain-com.kik.chat" == domain
                        || "AppDomainGroup-group.com.kik.chat" == domain) && path.EndsWith("kik.sqlite")));
                    break;
                case RestoreOptionType.VIBER:
                    // Any path ending in Contacts.data in either domain matches, so
                    // "MyContacts.data" or a file in a subfolder is returned as well.
                    flist.AddRange(FindInFileIndex((domain, path) => ("AppDomain-com.viber" == domain
                        || "AppDomainGroup-group.viber.share.container" == domain) && path.EndsWith("Contacts.data")));
                    break;
                case RestoreOptionType.TANGO:
                    flist.AddRange(FindInFileIndex((domain, path) => "AppDomain-com.sgiggle.Tango" == domain && path.EndsWith("tc.db")));
                    break;
            }

            return flist;
        }

        /// <summary>
        /// The full path in the backup of a device file given by its domain and relative path.
        /// </summary>
        protected string GetDeviceFileName(string domain, string devicePath)
        {
            // The domain and device path become the backup's own file name, which GetFullFileName
            // then turns into a full path.
            return GetFullFileName(DeviceFileName2BackupName(domain, devicePath));
        }

        /// <summary>
        /// The backup's file index: Manifest.db from iOS 10, Manifest.mbdb before.
        /// </summary>
        protected string GetFileIndexName()
        {
            var fileName = Path.Combine(m_strBackupPath, "Manifest.db");
            // Manifest.db is preferred. When it is absent, the Manifest.mbdb path is returned
            // without checking that it exists.
            return File.Exists(fileName) ? fileName : Path.Combine(m_strBackupPath, "Manifest.mbdb");
        }

        /// <summary>
        /// The full paths of the files in the file index that the filter accepts, for names that vary.
        /// </summary>
        protected List<string> FindInFileIndex(Func<string, string, bool> filter)
        {
            var finder = new FileIndexFinder(filter);
            // The factory chooses a decoder for the index file. When it gives null, no entries are
            // read and the result is an empty list.
            var decoder = mbdbFactory.CreateMbdbDecode(GetFileIndexName());
            if (null != decoder)
            {
                decoder.decode(GetFileIndexName(), finder);
                // The decoder goes back to the factory once decode has returned and the finder
                // holds its matches.
                mbdbFactory.FreeMbdbDecode(decoder);
            }

            var flist = new List<string>();
            // Matches keep the order the decoder reported them in, and each becomes a full path
            // exactly like a fixed device file.
            foreach (var entry in finder.m_found)
            {
                flist.Add(GetDeviceFileName(entry.Key, entry.Value));
            }
            return flist;
        }

        /// <summary>
        /// Collects the domain and path of every index entry that the filter accepts.
        /// </summary>
        private class FileIndexFinder : IMbdbDecodeCallback
        {
            private readonly Func<string, string, bool> m_filter;
            public readonly List<KeyValuePair<string, string>> m_found = new List<KeyValuePair<string, string>>();

            public FileIndexFinder(Func<string, string, bool> filter)
            {
                m_filter = filter;
            }

            public int OnMbdbDecode(ulong process, ulong total, string domain, string path)
            {
                // Entries missing a domain or path are dropped before the filter sees them, so
                // filters can call string methods on both.
                if (null != domain && null != path && m_filter(domain, path))
                {
                    m_found.Add(new KeyValuePair<string, string>(domain, path));
                }
                // Returning 0 lets decoding run on to the end of the index.
                return 0;
            }
        }
    }
}
