/*
 * Checks that the address book, SMS, message attachment, call history and voicemail readers turn
 * SQLite databases, built inside a temporary backup, into the expected wrapper objects. Each test
 * writes tables with TestBackup.Sql at the hashed path that DeviceFile gives. It then either runs
 * the pool for one RestoreOptionType and filters what PoolRecorder collected, or calls one
 * analysis directly through Run. Contact names reach messages, calls and voicemails through the
 * database from AddContacts, which the pool finds in the backup or which is passed in the extra
 * file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iOSBackupAnalysis;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Attachment;
using TS.Foundation.Data.Contact;
using TS.Foundation.Data.Message;
using TS.Foundation.Data.Restore;
using TS.Foundation.Data.VoiceMail;

/// <summary>
/// Contacts, messages, message attachments, call history and voicemail read from a backup.
/// </summary>
public class CommunicationsTests
{
    /// <summary>
    /// Path inside HomeDomain; DeviceFile turns the domain and this path into the hashed backup
    /// file name.
    /// </summary>
    private const string AddressBook = "Library/AddressBook/AddressBook.sqlitedb";

    /// <summary>
    /// Ann has a mobile number, a home fax and a custom-labelled email; Bob has neither number nor email.
    /// </summary>
    private static string AddContacts(TestBackup b)
    {
        // ABMultiValue.label points at the ABMultiValueLabel row with that rowid: label 1 is
        // Mobile, 2 is HomeFAX and 3 is the custom Gym. The assertions read property 3 as phone
        // numbers and property 4 as emails. The returned path can be handed to Run as an extra
        // file.
        return TestBackup.Sql(b.DeviceFile("HomeDomain", AddressBook),
            "create table ABPerson(ROWID integer primary key, First text, Last text, Middle text, Organization text, Note text)",
            "create table ABMultiValue(UID integer primary key, record_id integer, property integer, label integer, value text)",
            "create table ABMultiValueLabel(value text)",
            "insert into ABMultiValueLabel values('_$!<Mobile>!$_'), ('_$!<HomeFAX>!$_'), ('Gym')",
            "insert into ABPerson values(1, 'Ann', 'Lee', 'M', 'Acme', 'met at work'), (2, 'Bob', null, null, null, null)",
            "insert into ABMultiValue(record_id, property, label, value) values(1, 3, 1, '(555) 123-4567'), (1, 4, 3, 'ann@example.com'), (1, 3, 2, '555 000')");
    }

    /// <summary>
    /// Keeps each item and total passed to OnReceive by one analysis, and ignores begin and end.
    /// </summary>
    private sealed class Recorder : IBackupAnalysisCallback
    {
        public readonly List<object> Items = new List<object>();
        public readonly List<uint> Totals = new List<uint>();
        public void OnBegin(RestoreOptionType type) { }
        public void OnEnd(RestoreOptionType type) { }
        public void OnReceive(RestoreOptionType type, object data, uint process, uint total) { Items.Add(data); Totals.Add(total); }
    }

    /// <summary>
    /// Parses only the given database, synchronously. Cast throws if any received item is not a T,
    /// so an unexpected item type fails the test.
    /// </summary>
    private static List<T> Run<T>(SqliteAnalysis analysis, string db, List<string> extfiles = null)
    {
        var rec = new Recorder();
        analysis.SynParseData(new List<string> { db }, rec, extfiles);
        return rec.Items.Cast<T>().ToList();
    }

    /// <summary>
    /// Contacts come out in ROWID order. "(555) 123-4567" is reduced to 5551234567, and the wrapped
    /// labels are decoded to Mobile and Home fax. The custom email label Gym stays as the label,
    /// with Other as the type. Bob has no thumbnail row, so his Thumbnail is null, not empty.
    /// </summary>
    [Fact]
    public void ContactsAreGroupedPerPersonWithDecodedLabelsAndThumbnail()
    {
        using var b = new TestBackup();
        AddContacts(b);
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb"),
            "create table ABThumbnailImage(record_id integer, format integer, data blob)",
            "insert into ABThumbnailImage values(1, 0, x'0102')");

        var contacts = b.RunPool(RestoreOptionType.AddrBook).ItemsOf<ContactInfoWrapper>();

        Assert.Equal(new[] { "Ann", "Bob" }, contacts.Select(c => c.FirstName));
        var ann = contacts[0];
        Assert.Equal(("Lee", "M", "Acme", "met at work"), (ann.LastName, ann.MiddleName, ann.Organization, ann.Note));
        Assert.Equal(new byte[] { 1, 2 }, ann.Thumbnail);
        Assert.Equal(new[] { "5551234567:Mobile:Mobile", "555000:Home fax:Home fax" },
            ann.PhoneNumbers.Select(p => p.Number + ":" + p.Label + ":" + p.Type));
        var email = Assert.Single(ann.Emails);
        Assert.Equal(("ann@example.com", "Gym", "Other"), (email.Email, email.Label, email.Type));
        Assert.Empty(contacts[1].PhoneNumbers);
        Assert.Null(contacts[1].Thumbnail);
    }

    /// <summary>
    /// Handle 1 holds Ann's phone digits, so that conversation is named Ann Lee. Handle 2 is an
    /// email no contact has, which gives an empty name. LocalAccount comes from
    /// destination_caller_id.
    /// </summary>
    [Fact]
    public void MessagesFormConversationsWithContactNamesAndAttachments()
    {
        using var b = new TestBackup(subFolders: true);
        AddContacts(b);
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/SMS/sms.db"),
            "create table message(ROWID integer primary key, handle_id integer, date integer, text text, service text, is_from_me integer, cache_has_attachments integer, destination_caller_id text, is_sent integer)",
            "create table handle(ROWID integer primary key, id text)",
            "create table chat_message_join(chat_id integer, message_id integer)",
            "create table chat_handle_join(chat_id integer, handle_id integer)",
            "create table attachment(ROWID integer primary key, filename text, mime_type text, created_date integer)",
            "create table message_attachment_join(message_id integer, attachment_id integer)",
            "insert into handle values(1, '5551234567'), (2, 'bob@example.org')",
            "insert into chat_handle_join values(1, 1), (2, 2)",
            "insert into chat_message_join values(1, 1), (2, 2), (1, 3)",
            // 600000000 s after 2001-01-01 in nanoseconds is 2020-01-06 10:40:00 UTC.
            "insert into message values(1, 1, 600000000000000000, 'hi', 'SMS', 1, 0, '+15550100', 1)",
            "insert into message values(2, 2, 600000100000000000, 'see files', 'iMessage', 1, 1, 'me@example.org', 0)",
            "insert into message values(3, 1, 600000200000000000, 'bye', 'SMS', 0, 0, '+15550100', 0)",
            "insert into attachment values(1, '~/Library/SMS/Attachments/01/at_0/IMG_1.jpeg', 'image/jpeg', 0), (2, '~/Library/SMS/Attachments/02/at_1/report.pdf', 'application/pdf', 0)",
            "insert into message_attachment_join values(2, 1), (2, 2)");

        var conversations = b.RunPool(RestoreOptionType.SMS).ItemsOf<MessageInfoWrapper>();

        // Ann's conversation has the latest message, so it comes first.
        Assert.Equal(new[] { "5551234567", "bob@example.org" }, conversations.Select(c => c.Phone));
        var ann = conversations[0];
        Assert.Equal(("Ann Lee", "+15550100"), (ann.Name, ann.LocalAccount));
        // is_from_me decides the type: 'hi' has 1 and 'bye' has 0. Within a conversation the
        // oldest message comes first.
        Assert.Equal(new[] { "hi:Sent", "bye:Received" }, ann.Contents.Select(m => m.Content + ":" + m.Type));
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), ann.Contents[0].Date);
        var bob = conversations[1];
        Assert.Equal(("", "me@example.org"), (bob.Name, bob.LocalAccount));
        // Message 2 has cache_has_attachments 1 and two join rows. Its contents are the two
        // attachments, typed from mime_type, with no separate entry for 'see files'. Both are Sent
        // because is_from_me is 1, even though is_sent is 0.
        Assert.Equal(new[] { MessageContentType.ContentTypePicture, MessageContentType.ContentTypePdf }, bob.Contents.Select(m => m.ContentTypeFlag));
        Assert.Equal(new[] { "IMG_1.jpeg", "report.pdf" }, bob.Contents.Select(m => m.Title));
        // "~/Library/SMS/..." is resolved in MediaDomain as Library/SMS/..., giving the hashed
        // path; the file itself is never written.
        Assert.Equal(b.DeviceFile("MediaDomain", "Library/SMS/Attachments/01/at_0/IMG_1.jpeg"), bob.Contents[0].Content);
        Assert.All(bob.Contents, m => Assert.Equal(MessageType.Sent, m.Type));
    }

    /// <summary>
    /// Without a destination_caller_id column, LocalAccount is empty. The date 600000000 here is
    /// already in seconds, yet it gives the same instant as the nanosecond value used earlier. The
    /// old table groups by address: '(555) 2' and '555 2' both reduce to 5552, so they form one
    /// conversation. Flags 2 reads as Received and 3 as Sent, and dates are Unix seconds.
    /// </summary>
    [Fact]
    public void MessagesFallBackToQueriesWithoutCallerIdAndToTheOldTable()
    {
        using var b = new TestBackup();
        var noCallerId = TestBackup.Sql(Path.Combine(b.Root, "new.db"),
            "create table message(ROWID integer primary key, handle_id integer, date integer, text text, service text, is_from_me integer, cache_has_attachments integer, is_sent integer)",
            "create table handle(ROWID integer primary key, id text)",
            "create table chat_message_join(chat_id integer, message_id integer)",
            "create table chat_handle_join(chat_id integer, handle_id integer)",
            "insert into handle values(1, '555-1')", "insert into chat_handle_join values(1, 1)", "insert into chat_message_join values(1, 1)",
            "insert into message values(1, 1, 600000000, 'old seconds', 'SMS', 0, 0, 0)");
        var old = TestBackup.Sql(Path.Combine(b.Root, "old.db"),
            "create table message(ROWID integer primary key, date integer, address text, text text, flags integer, recipients blob)",
            "insert into message(date, address, text, flags) values(1300000000, '(555) 2', 'in', 2), (1300000100, '555 2', 'out', 3)");

        var first = Assert.Single(Run<MessageInfoWrapper>(new MessageAnalysis(), noCallerId));
        Assert.Empty(first.LocalAccount);
        Assert.Equal(("5551", MessageType.Received), (first.Phone, first.Contents[0].Type));
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), first.Contents[0].Date);

        var second = Assert.Single(Run<MessageInfoWrapper>(new MessageAnalysis(), old));
        Assert.Equal("5552", second.Phone);
        Assert.Equal(new[] { "in:Received", "out:Sent" }, second.Contents.Select(m => m.Content + ":" + m.Type));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1300000000).UtcDateTime, second.Contents[0].Date);
    }

    /// <summary>
    /// Attachments come newest first: notes.txt at 600000100 comes before clip.MOV at 600000000.
    /// Overall progress reaches 1.0 with the last row.
    /// </summary>
    [Fact]
    public void MessageAttachmentsAreMappedIntoMediaDomain()
    {
        using var b = new TestBackup(subFolders: true);
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/SMS/sms.db"),
            "create table attachment(ROWID integer primary key, filename text, mime_type text, created_date integer)",
            "insert into attachment values(1, '~/Library/SMS/Attachments/0a/10/clip.MOV', 'video/quicktime', 600000000), (2, '~/Library/SMS/Attachments/0b/11/notes.txt', 'text/plain', 600000100)");

        var rec = b.RunPool(RestoreOptionType.MMSAttachments);
        var items = rec.ItemsOf<MessageAttachmentInfoWrapper>();

        Assert.Equal(new[] { "notes.txt", "clip.MOV" }, items.Select(a => a.FileName));
        Assert.Equal(new[] { AttachmentType.Text, AttachmentType.Video }, items.Select(a => a.Type));
        Assert.Equal(b.DeviceFile("MediaDomain", "Library/SMS/Attachments/0a/10/clip.MOV"), items[1].Path);
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), items[1].Date);
        Assert.Equal(1.0, rec.Progress.Last());
    }

    /// <summary>
    /// The expected date has no quarter second and 61.5 becomes 61, so both are cut to whole
    /// seconds. ZORIGINATED 1 means outgoing, and the newer call is listed first. The address book
    /// is written only after this pool run, so these calls carry no names.
    /// </summary>
    [Fact]
    public void CallsAreReadFromEachSchemaWithNamesWhenContactsAreGiven()
    {
        using var b = new TestBackup();
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata"),
            "create table ZCALLRECORD(ROWID integer primary key, ZDATE real, ZADDRESS text, ZORIGINATED integer, ZDURATION real, ZLOCAL_ADDRESS text)",
            "insert into ZCALLRECORD(ZDATE, ZADDRESS, ZORIGINATED, ZDURATION, ZLOCAL_ADDRESS) values(600000000.25, '555-123-4567', 1, 61.5, '+15550100'), (600000100, '555 9', 0, 0, null)");
        var calls = b.RunPool(RestoreOptionType.CallHistory).ItemsOf<CallInfoWrapper>();
        Assert.Equal(new[] { "5559:False:0:", "5551234567:True:61:+15550100" },
            calls.Select(c => c.Number + ":" + c.IsOutgoing + ":" + c.Duration + ":" + c.LocalAddress));
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), calls[1].Date);

        // A table without ZLOCAL_ADDRESS gives a null LocalAddress, and '(555) 123-4567' matches
        // Ann.
        var contacts = new List<string> { AddContacts(b) };
        var noLocal = TestBackup.Sql(Path.Combine(b.Root, "nolocal.db"),
            "create table ZCALLRECORD(ROWID integer primary key, ZDATE real, ZADDRESS text, ZORIGINATED integer, ZDURATION real)",
            "insert into ZCALLRECORD(ZDATE, ZADDRESS, ZORIGINATED, ZDURATION) values(600000000, '(555) 123-4567', 0, 5)");
        var call = Assert.Single(Run<CallInfoWrapper>(new CallAnalysis(), noLocal, contacts));
        Assert.Equal(("Ann Lee", false, (string)null), (call.Name, call.IsOutgoing, call.LocalAddress));

        // The old call table uses Unix seconds and flags, where 5 reads as outgoing and 4 as
        // incoming. '555 000' matches Ann's home fax, so a fax number still supplies a name.
        var old = TestBackup.Sql(Path.Combine(b.Root, "call_history.db"),
            "create table call(ROWID integer primary key, date integer, address text, flags integer, duration integer)",
            "insert into call(date, address, flags, duration) values(1300000000, '555 000', 5, 30), (1300000100, '555 9', 4, 2)");
        var oldCalls = Run<CallInfoWrapper>(new CallAnalysis(), old, contacts);
        Assert.Equal(new[] { "5559:False:", "555000:True:Ann Lee" }, oldCalls.Select(c => c.Number + ":" + c.IsOutgoing + ":" + c.Name));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1300000000).UtcDateTime, oldCalls[1].Date);
    }

    /// <summary>
    /// 1578307200 Unix seconds is 2020-01-06 10:40:00 UTC. Audio is expected at
    /// Library/Voicemail/&lt;ROWID&gt;.amr, so only row 7 gets a Path. +4912345 matches no contact,
    /// so its Name is null.
    /// </summary>
    [Fact]
    public void VoicemailsHaveTheirSenderNameAndAudioWhereItIsInTheBackup()
    {
        using var b = new TestBackup();
        var db = TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/Voicemail/voicemail.db"),
            "create table voicemail(ROWID integer primary key, date integer, duration integer, sender text)",
            "insert into voicemail values(7, 1578307200, 12, '5551234567'), (8, 1578307300, 3, '+4912345')");
        var audio = b.AddDeviceFile("HomeDomain", "Library/Voicemail/7.amr");

        var pooled = b.RunPool(RestoreOptionType.VoiceMail).ItemsOf<VoiceMailInfoWrapper>();
        Assert.Equal(new[] { "5551234567", "+4912345" }, pooled.Select(v => v.Sender));

        var items = Run<VoiceMailInfoWrapper>(new VoiceMailAnalysis(), db, new List<string> { AddContacts(b) });
        Assert.Equal((new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), 12L, "Ann Lee", audio),
            (items[0].Date, items[0].Duration, items[0].Name, items[0].Path));
        Assert.Null(items[1].Name);
        Assert.Null(items[1].Path);
    }
}
