/*
 * Runs the app-file readers and the WhatsApp, Kik, Viber and Tango chat readers, mostly through
 * the pool, on backups written by TestBackup. WriteManifestDb and WriteManifestMbdb build the two
 * forms of the file index, which several readers use to find device files whose names vary. The
 * cancel test subclasses AppPhotoAnalysis and calls CancelAnalysis from inside its decode
 * callback. Recorder keeps the items and totals a parser reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using iOSBackupAnalysis;
using TS.Foundation;
using TS.Foundation.Data.AppFile;
using TS.Foundation.Data.Message;
using TS.Foundation.Data.Restore;

/// <summary>
/// Issue 5: app files (photos, videos, documents, Viber attachments) and the WhatsApp, Kik, Viber
/// and Tango readers, run through the pool on backups built here.
/// </summary>
public class ChatAppsTests
{
    /// <summary>
    /// Device domains under which the chat and app-file readers look.
    /// </summary>
    const string WhatsApp = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
    const string KikGroup = "AppDomainGroup-group.com.kik.chat";
    const string ViberGroup = "AppDomainGroup-group.viber.share.container";

    // Manifest.db listing the given device files.
    static void WriteManifestDb(TestBackup b, params (string domain, string path)[] files)
    {
        // fileID is the backup file name derived from domain and path, and every row gets flags 1.
        var rows = files.Select(f => string.Format("insert into Files values('{0}', '{1}', '{2}', 1, null)",
            BackupAnalysisUtilImpl.DeviceFileName2BackupName(f.domain, f.path), f.domain, f.path));
        TestBackup.Sql(Path.Combine(b.Root, "Manifest.db"),
            new[] { "create table Files (fileID text primary key, domain text, relativePath text, flags integer, file blob)" }.Concat(rows).ToArray());
    }

    // Manifest.mbdb listing the given device files: header, then per file five strings and 40 fixed bytes.
    static string WriteManifestMbdb(TestBackup b, params (string domain, string path)[] files)
    {
        // \x05 and \x00 are separate escapes, because the backslash after 5 is no hex digit. The
        // result is the 6-byte header "mbdb", 5, 0.
        var bytes = new List<byte>(Encoding.ASCII.GetBytes("mbdb\x05\x00"));
        foreach (var (domain, path) in files)
        {
            // Domain and path, each with a 2-byte big-endian length.
            foreach (var text in new[] { domain, path })
            {
                var data = Encoding.UTF8.GetBytes(text);
                bytes.Add((byte)(data.Length >> 8));
                bytes.Add((byte)data.Length);
                bytes.AddRange(data);
            }
            // Three null strings, each written as 0xFFFF.
            for (int i = 0; i < 3; i++) { bytes.Add(0xFF); bytes.Add(0xFF); }
            // 40 zero bytes. The last one is the property count, here 0, so no pairs follow.
            bytes.AddRange(new byte[40]);
        }
        var index = Path.Combine(b.Root, "Manifest.mbdb");
        File.WriteAllBytes(index, bytes.ToArray());
        return index;
    }

    [Fact]
    public void AppFiles_PoolKeepsFilesByExtensionAndDomain()
    {
        using var b = new TestBackup(subFolders: true);
        // Seven files go into the backup. Only the app domain's photo, PDF and MP4 and the Viber
        // picture are expected back; IMG_1.jpg in CameraRollDomain, x.png in HomeDomain and the
        // file without an extension give no item.
        var files = new[]
        {
            ("AppDomain-com.example.reader", "Documents/photo.JPG"), ("AppDomain-com.example.reader", "Documents/book.pdf"),
            ("AppDomain-com.example.reader", "Documents/clip.mp4"), (ViberGroup, "Attachments/pic.jpg"),
            ("CameraRollDomain", "Media/DCIM/IMG_1.jpg"), ("HomeDomain", "Library/x.png"),
            ("AppDomain-com.example.reader", "Documents/noext"),
        };
        foreach (var (domain, path) in files)
            b.AddDeviceFile(domain, path);
        // Listed in the index but absent from the backup folder.
        WriteManifestDb(b, files.Append(("AppDomain-com.example.reader", "Documents/gone.png")).ToArray());

        var rec = b.RunPool(RestoreOptionType.AppPhoto, RestoreOptionType.AppDocment, RestoreOptionType.AppVideo, RestoreOptionType.VIBERAttachment);

        var items = rec.ItemsOf<AppFileInfo>();
        // Extensions match regardless of case (photo.JPG). pic.jpg from the Viber group counts as
        // an app photo too, while gone.png, which is only in the index, is not reported.
        Assert.Equal(new[] { "photo.JPG", "pic.jpg" }, items.Where(i => i.FileType == AppFileType.APP_FILE_PHOTO).Select(i => i.Title).OrderBy(t => t));
        var doc = Assert.Single(items, i => i.FileType == AppFileType.APP_FILE_DOC);
        // LocalPath is the file's location in the backup folder, as DeviceFile gives it.
        Assert.Equal(b.DeviceFile("AppDomain-com.example.reader", "Documents/book.pdf"), doc.LocalPath);
        Assert.Equal(3, doc.Size);
        Assert.Equal("clip.mp4", Assert.Single(items, i => i.FileType == AppFileType.APP_FILE_VIDEO).Title);
        // Viber's filter keeps only its own domains.
        Assert.Equal(ViberGroup, Assert.Single(items, i => i.FileType == AppFileType.APPFILE_MEDIA_FILE).AppDomainName);
        // The pool ends once for all four categories.
        Assert.Equal(1, rec.AllDoneCount);
    }

    [Fact]
    public void AppFiles_ReadManifestMbdb()
    {
        // Product version 9.3 with a Manifest.mbdb index instead of Manifest.db.
        using var b = new TestBackup(productVersion: "9.3");
        b.AddDeviceFile("AppDomain-com.example.reader", "Documents/a.txt");
        b.AddDeviceFile("AppDomain-com.example.reader", "Documents/b.epub");
        var index = WriteManifestMbdb(b, ("AppDomain-com.example.reader", "Documents/a.txt"), ("AppDomain-com.example.reader", "Documents/b.epub"));

        var rec = new Recorder();
        new AppDocmentAnalysis().SynParseData(new List<string> { index }, rec, null);

        Assert.Equal(new[] { "a.txt", "b.epub" }, rec.Items.Cast<AppFileInfo>().Select(i => i.Title));
        // Each report carries total 2, the number of matching files in the index.
        Assert.Equal(new uint[] { 2, 2 }, rec.Totals.ToArray());
    }

    // Cancels from another thread at the first entry: the cancel must not wait for the decoding
    // (the lock is not held while decoding) and must stop the decoder itself.
    class CancellingAnalysis : AppPhotoAnalysis
    {
        /// <summary>
        /// Counts how often the decoder called back.
        /// </summary>
        public int Calls;
        public bool CancelReturned;

        public override int OnMbdbDecode(ulong process, ulong total, string domain, string path)
        {
            // Only the first entry triggers the cancel. CancelAnalysis runs on a pool thread, and
            // the 10-second Wait returns false if the cancel cannot finish while the decoder is
            // still in this callback.
            if (1 == ++Calls)
                CancelReturned = Task.Run(() => CancelAnalysis()).Wait(TimeSpan.FromSeconds(10));
            return 0;
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AppFiles_CancelStopsTheDecoding(bool mbdb)
    {
        using var b = new TestBackup();
        // Twenty PNG files, so decoding would clearly go past the first entry if the cancel did
        // not stop it.
        var files = Enumerable.Range(0, 20).Select(i => ("AppDomain-com.example.app", "Documents/p" + i + ".png")).ToArray();
        foreach (var (domain, path) in files)
            b.AddDeviceFile(domain, path);
        // When mbdb is false, the index is the Manifest.db written by WriteManifestDb.
        string index = Path.Combine(b.Root, "Manifest.db");
        if (mbdb)
            index = WriteManifestMbdb(b, files);
        else
            WriteManifestDb(b, files);

        var analysis = new CancellingAnalysis();
        var rec = new Recorder();
        analysis.SynParseData(new List<string> { index }, rec, null);

        Assert.True(analysis.CancelReturned);
        // One call only: no further entry was decoded after the cancel.
        Assert.Equal(1, analysis.Calls);
        Assert.Empty(rec.Items);
        // A cancelled parse does not count as parsed.
        Assert.False(analysis.IsParsed());
    }

    [Fact]
    public void Whatsapp_PoolGroupsMessagesPerChatAndReportsMedia()
    {
        using var b = new TestBackup();
        // Chat 1 (Alice) holds message 1, received 'hi', and message 2, sent by me, of type 2 with
        // a media item. Chat 2 (Bob) holds message 3.
        TestBackup.Sql(b.DeviceFile(WhatsApp, "ChatStorage.sqlite"),
            "create table ZWAMESSAGE(Z_PK integer primary key, ZFROMJID text, ZTOJID text, ZISFROMME int, ZMESSAGETYPE int, ZMESSAGEDATE real, ZTEXT text, ZSTANZAID text)",
            "create table ZWACHATSESSION(Z_PK integer primary key, ZCONTACTJID text, ZPARTNERNAME text, ZLASTMESSAGEDATE real)",
            "create table ZWAMEDIAITEM(Z_PK integer primary key, ZMESSAGE int, ZMEDIALOCALPATH text, ZXMPPTHUMBPATH text, ZTHUMBNAILLOCALPATH text, ZFILESIZE int)",
            "insert into ZWACHATSESSION values(1, '111@s.whatsapp.net', 'Alice', 600000100.5), (2, '222@s.whatsapp.net', 'Bob', 600000200)",
            "insert into ZWAMESSAGE values(1, '111@s.whatsapp.net', null, 0, 0, 600000000.25, 'hi', 's1'), (2, null, '111@s.whatsapp.net', 1, 2, 600000050, null, 's2'), " +
            "(3, '222@s.whatsapp.net', null, 0, 0, 600000070, 'from Bob', 's3')",
            "insert into ZWAMEDIAITEM values(1, 2, 'Media/111@s.whatsapp.net/1/2/x.mp4', 'Media/111@s.whatsapp.net/1/2/x.thumb', null, 100)");

        var rec = b.RunPool(RestoreOptionType.Whatsapp, RestoreOptionType.WhatsappMsgAttachment);

        var chats = rec.ItemsOf<MessageInfoWrapper>();
        // Chats come in session order, Alice then Bob.
        Assert.Equal(new[] { "Alice", "Bob" }, chats.Select(c => c.Name));
        var alice = chats[0];
        Assert.Equal("111@s.whatsapp.net", alice.Phone);
        // 600000000.25 is expected as exactly 10:40:00, so the quarter second is dropped.
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), alice.Contents[0].Date);
        Assert.Equal(("hi", MessageType.Received, MessageContentType.ContentTypeString), (alice.Contents[0].Content, alice.Contents[0].Type, alice.Contents[0].ContentTypeFlag));
        var video = alice.Contents[1];
        // The media path gets the Message/ folder prepended inside the WhatsApp domain.
        Assert.Equal(b.DeviceFile(WhatsApp, "Message/Media/111@s.whatsapp.net/1/2/x.mp4"), video.Content);
        Assert.Equal(("x.mp4", MessageType.Sent, MessageContentType.MESSAGE_CONTENT_VIDEO), (video.Title, video.Type, video.ContentTypeFlag));

        var media = Assert.Single(rec.ItemsOf<ChatAttachmentInfo>());
        Assert.Equal(video.Content, media.LocalPath);
        // ThumbPath comes from ZXMPPTHUMBPATH, since ZTHUMBNAILLOCALPATH is null.
        Assert.Equal(b.DeviceFile(WhatsApp, "Message/Media/111@s.whatsapp.net/1/2/x.thumb"), media.ThumbPath);
        Assert.Equal(("111@s.whatsapp.net", "Alice", MessageContentType.MESSAGE_CONTENT_VIDEO), (media.Address, media.Name, media.ContentType));
        // The message's own date, 600000050 seconds after 2001-01-01, not the chat's last one.
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 50, DateTimeKind.Utc), media.Date);
    }

    /// <summary>
    /// One account database under cores/private/&lt;account&gt;. User 1 has a sent text (ZTYPE 2),
    /// a received attachment (ZTYPE 1) whose content is named c-&lt;account&gt;, and a message of
    /// ZTYPE 3.
    /// </summary>
    static void KikDatabase(TestBackup b, string account, string user)
    {
        TestBackup.Sql(b.DeviceFile(KikGroup, "cores/private/" + account + "/kik.sqlite"),
            "create table ZKIKUSER(Z_PK integer primary key, ZDISPLAYNAME text, ZJID text)",
            "create table ZKIKMESSAGE(Z_PK integer primary key, ZUSER int, ZTIMESTAMP real, ZBODY text, ZTYPE int)",
            "create table ZKIKATTACHMENT(Z_PK integer primary key, ZMESSAGE int, ZCONTENT text, ZTIMESTAMP real)",
            $"insert into ZKIKUSER values(1, '{user}', '{user}@talk.kik.com')",
            $"insert into ZKIKMESSAGE values(1, 1, 600000000, 'hello {user}', 2), (2, 1, 600000010, null, 1), (3, 1, 600000020, 'system', 3)",
            $"insert into ZKIKATTACHMENT values(1, 2, 'c-{account}', 600000010)");
    }

    [Fact]
    public void Kik_PoolReadsEachAccountDatabaseWithItsAttachments()
    {
        using var b = new TestBackup(subFolders: true);
        KikDatabase(b, "acc1", "carol");
        KikDatabase(b, "acc2", "dave");
        // acc1's attachment lies under attachments/ and acc2's under content_manager/data_cache/;
        // both places are expected to be searched.
        b.AddDeviceFile(KikGroup, "cores/private/acc1/attachments/c-acc1");
        b.AddDeviceFile(KikGroup, "cores/private/acc2/content_manager/data_cache/c-acc2");
        WriteManifestDb(b, (KikGroup, "cores/private/acc1/kik.sqlite"), (KikGroup, "cores/private/acc2/kik.sqlite"),
            (KikGroup, "cores/private/acc1/attachments/c-acc1"), (KikGroup, "cores/private/acc2/content_manager/data_cache/c-acc2"));
        var files = new Dictionary<string, string>
        {
            ["acc1"] = b.DeviceFile(KikGroup, "cores/private/acc1/attachments/c-acc1"),
            ["acc2"] = b.DeviceFile(KikGroup, "cores/private/acc2/content_manager/data_cache/c-acc2"),
        };

        var rec = b.RunPool(RestoreOptionType.KIK, RestoreOptionType.KIKAttachment);

        // Sorting by account makes the check independent of the order in which the two databases
        // are read.
        var chats = rec.ItemsOf<MessageInfoWrapper>().OrderBy(c => c.LocalAccount).ToList();
        Assert.Equal(new[] { "acc1", "acc2" }, chats.Select(c => c.LocalAccount));
        Assert.Equal(("carol", "carol@talk.kik.com"), (chats[0].Name, chats[0].Email));
        foreach (var chat in chats)
        {
            // The group message (ZTYPE 3) is left out; the sent body and the received attachment stay.
            Assert.Equal(2, chat.Contents.Count);
            Assert.Equal(("hello " + chat.Name, MessageType.Sent), (chat.Contents[0].Content, chat.Contents[0].Type));
            Assert.Equal((files[chat.LocalAccount], MessageType.Received), (chat.Contents[1].Content, chat.Contents[1].Type));
        }

        var attachments = rec.ItemsOf<ChatAttachmentInfo>().OrderBy(a => a.LocalAccount).ToList();
        Assert.Equal(new[] { files["acc1"], files["acc2"] }, attachments.Select(a => a.LocalPath));
        Assert.Equal("c-acc2", attachments[1].Title);
        // ZTIMESTAMP 600000010 gives 10:40:10 UTC.
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 10, DateTimeKind.Utc), attachments[1].Date);
    }

    [Fact]
    public void Viber_PoolNamesConversationsByMembersAndTypesAttachments()
    {
        using var b = new TestBackup();
        // Conversation 7 links to phone entries 70 and 71, and conversation 8 only to 71. 15550001
        // matches the contact Erin Jr; 15550002 matches no contact.
        TestBackup.Sql(b.DeviceFile(ViberGroup, "database/Contacts.data"),
            "create table ZVIBERMESSAGE(Z_PK integer primary key, ZCONVERSATION int, ZDATE real, ZSTATE text, ZTEXT text, ZATTACHMENT int, ZSEQ int)",
            "create table ZATTACHMENT(Z_PK integer primary key, ZNAME text)",
            "create table Z_4PHONENUMINDEXES(Z_4CONVERSATIONS int, Z_9PHONENUMINDEXES int)",
            "create table ZPHONENUMBER(Z_PK integer primary key, ZMEMBER int, ZCANONIZEDPHONENUM text)",
            "create table ZABCONTACTNUMBER(Z_PK integer primary key, ZCANONIZEDPHONENUM text, ZCONTACT int)",
            "create table ZABCONTACT(Z_PK integer primary key, ZMAINNAME text, ZSUFFIXNAME text)",
            "insert into Z_4PHONENUMINDEXES values(7, 70), (7, 71), (8, 71)",
            "insert into ZPHONENUMBER values(1, 70, '15550001'), (2, 71, '15550002')",
            "insert into ZABCONTACTNUMBER values(1, '15550001', 1)",
            "insert into ZABCONTACT values(1, 'Erin', 'Jr')",
            "insert into ZATTACHMENT values(1, 'clip.MOV'), (2, 'notes.xlsx')",
            "insert into ZVIBERMESSAGE values(1, 7, 600000000, 'received', 'hi', null, 1), (2, 7, 600000010, 'delivered', '', 1, 2), " +
            "(3, 7, 600000020, 'send', '', null, 3), (4, 8, 600000030, 'received', '', 2, 4), (5, 8, 600000040, 'send', 'x', null, 0)");
        WriteManifestDb(b, (ViberGroup, "database/Contacts.data"));

        var rec = b.RunPool(RestoreOptionType.VIBER);

        var chats = rec.ItemsOf<MessageInfoWrapper>();
        Assert.Equal(2, chats.Count);
        // Members are named by main name plus suffix when a contact matches, otherwise by number,
        // joined with ", "; Phone joins the numbers.
        Assert.Equal(("Erin Jr, 15550002", "15550001, 15550002"), (chats[0].Name, chats[0].Phone));
        // The empty row 3 and the ZSEQ 0 row 5 are left out.
        Assert.Equal(new[] { "hi", "clip.MOV" }, chats[0].Contents.Select(c => c.Content));
        // State 'received' maps to Received and 'delivered' to Sent.
        Assert.Equal(new[] { MessageType.Received, MessageType.Sent }, chats[0].Contents.Select(c => c.Type));
        // The attachment name clip.MOV gives a video type, and notes.xlsx gives an XLS type.
        Assert.Equal(MessageContentType.MESSAGE_CONTENT_VIDEO, chats[0].Contents[1].ContentTypeFlag);
        Assert.Equal(("15550002", MessageContentType.MESSAGE_CONTENT_XLS), (chats[1].Name, chats[1].Contents.Single().ContentTypeFlag));
    }

    // A protobuf length-delimited field: tag varint (number << 3 | 2), length, bytes.
    static byte[] Field(int number, byte[] value)
    {
        var bytes = new List<byte>();
        // Example: field 21 gives tag 170, written as 0xAA 0x01; field 4 gives 0x22 in a single
        // byte.
        for (uint tag = (uint)(number << 3 | 2); ; tag >>= 7)
        {
            if (tag < 0x80) { bytes.Add((byte)tag); break; }
            bytes.Add((byte)(tag & 0x7F | 0x80));
        }
        // The length is written as one byte, so each value here stays under 128 bytes.
        bytes.Add((byte)value.Length);
        bytes.AddRange(value);
        return bytes.ToArray();
    }

    /// <summary>
    /// Joins the fields and base64-encodes them, which is the form the payload column holds.
    /// </summary>
    static string Payload(params byte[][] fields) => Convert.ToBase64String(fields.SelectMany(f => f).ToArray());

    [Fact]
    public void Tango_PoolDecodesTheTextFromThePayload()
    {
        using var b = new TestBackup();
        var utf8 = Encoding.UTF8;
        // Field 2 (conversation), a varint field 3, a 64-bit field 9 and a 32-bit field 10
        // precede the text in field 4; field 21 carries the sender's name in its field 1.
        var received = Payload(Field(2, utf8.GetBytes("conv-1")), new byte[] { 0x18, 0x96, 0x01 }, new byte[] { 0x49, 1, 2, 3, 4, 5, 6, 7, 8 },
            new byte[] { 0x55, 1, 2, 3, 4 }, Field(4, utf8.GetBytes("Grüße")), Field(21, Field(1, utf8.GetBytes("Frank"))));
        var sent = Payload(Field(4, utf8.GetBytes("thanks")), Field(21, Field(1, utf8.GetBytes("Me"))));
        // Field 4 claims 16 bytes (0x10), but only one byte follows.
        var truncated = Convert.ToBase64String(new byte[] { 0x22, 0x10, 0x41 });
        // Row 3 is not base64, row 4 is truncated, row 5 belongs to conversation 'invisible', and
        // row 6 has type 1 with a media id; none of them is expected in the result.
        TestBackup.Sql(b.DeviceFile("AppDomain-com.sgiggle.Tango", "Library/Application Support/tc.db"),
            "create table messages(msg_id integer primary key, conv_id text, type int, media_id text, send_time int, direction int, status int, payload text, del_status int)",
            $"insert into messages values(1, 'conv-1', 0, null, 1588334400123, 2, 0, '{received}', 0), (2, 'conv-1', 0, null, 1588334500000, 1, 0, '{sent}', 0)",
            $"insert into messages values(3, 'conv-1', 0, null, 1, 2, 0, 'not base64!', 0), (4, 'conv-1', 0, null, 1, 2, 0, '{truncated}', 0)",
            $"insert into messages values(5, 'invisible', 0, null, 1, 1, 0, '{sent}', 0), (6, 'conv-2', 1, 'm', 1, 1, 0, '{sent}', 0)");
        WriteManifestDb(b, ("AppDomain-com.sgiggle.Tango", "Library/Application Support/tc.db"));

        var rec = b.RunPool(RestoreOptionType.TANGO);

        var chat = Assert.Single(rec.ItemsOf<MessageInfoWrapper>());
        // Phone is the conversation id. Name is the sender of the received message, not 'Me' from
        // the sent one.
        Assert.Equal(("conv-1", "Frank"), (chat.Phone, chat.Name));
        Assert.Equal(new[] { "Grüße", "thanks" }, chat.Contents.Select(c => c.Content));
        Assert.Equal(new[] { MessageType.Received, MessageType.Sent }, chat.Contents.Select(c => c.Type));
        // send_time 1588334400123 is in milliseconds, and the expected date drops the 123 ms.
        Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc), chat.Contents[0].Date);
    }

    class Recorder : IBackupAnalysisCallback
    {
        public readonly List<object> Items = new List<object>();
        public readonly List<uint> Totals = new List<uint>();

        public void OnBegin(RestoreOptionType type) { }

        public void OnEnd(RestoreOptionType type) { }

        public void OnReceive(RestoreOptionType type, object data, uint process, uint total)
        {
            Items.Add(data);
            // Keeps each report's total, so a test can check the count a parser announced.
            Totals.Add(total);
        }
    }
}
