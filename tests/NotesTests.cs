/*
 * Checks the Notes readers against a NoteStore.sqlite built in the Notes group container of a
 * temporary backup, and against an older notes.sqlite. F and Gzip build the gzipped protobuf that
 * a note's ZDATA holds, and NoteData wraps it as an SQL hex literal. AddNoteStore creates the
 * schema with account ACC before each test's rows. Each test runs the pool for Notes or
 * NotesAttachment and checks the decoded text, the attachment names and types, and each file's
 * path in the backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using TS.Foundation.Data.Attachment;
using TS.Foundation.Data.Note;
using TS.Foundation.Data.Restore;

public class NotesTests
{
    private const string Group = "AppDomainGroup-group.com.apple.notes";

    // A length-delimited protobuf field made of the given strings (UTF-8) and byte arrays.
    private static byte[] F(int field, params object[] parts)
    {
        var body = new List<byte>();
        foreach (var part in parts)
        {
            // Byte arrays are copied unchanged, so nested F results become submessages; any other
            // part must be a string or the cast throws.
            body.AddRange(part as byte[] ?? Encoding.UTF8.GetBytes((string)part));
        }
        var bytes = new List<byte>();
        // The key is the field number shifted left 3 with wire type 2, then comes the body length,
        // each written as a base-128 varint.
        foreach (var n in new[] { field << 3 | 2, body.Count })
        {
            for (var v = n; ; v >>= 7)
            {
                // Each byte takes 7 bits, with 0x80 set on all but the last: a 200-byte body gives
                // 0xC8 0x01, and field 12 gives the single key 0x62.
                bytes.Add((byte)(v < 0x80 ? v : v & 0x7F | 0x80));
                if (v < 0x80) break;
            }
        }
        bytes.AddRange(body);
        return bytes.ToArray();
    }

    private static byte[] Gzip(byte[] data)
    {
        var output = new MemoryStream();
        // The GZipStream is disposed before ToArray so that its final block and trailer reach the
        // MemoryStream.
        using (var gz = new GZipStream(output, CompressionMode.Compress))
        {
            gz.Write(data);
        }
        return output.ToArray();
    }

    // ZDATA of a note: root 2 -> document 3 -> note (2 text, 5 runs); a run's 12 names an attachment. 0x08/0x10 are varints to skip.
    private static string NoteData(string text, params (string id, string uti)[] attachments)
    {
        var note = new List<object> { F(2, text) };
        foreach (var a in attachments)
        {
            // A run holds the varint, then field 12 with the id in 1 and the UTI in 2.
            note.Add(F(5, new byte[] { 0x08, 0x01 }, F(12, F(1, a.id), F(2, a.uti))));
        }
        return "X'" + Convert.ToHexString(Gzip(F(2, new byte[] { 0x10, 0x00 }, F(3, note.ToArray())))) + "'";
    }

    // NoteStore.sqlite with account ACC with the rows given after the schema.
    private static void AddNoteStore(TestBackup b, params string[] rows)
    {
        // Z_PRIMARYKEY names entity 1 ICAccount, so the row with Z_ENT 1 and ZIDENTIFIER ACC is
        // the account; expected paths start with Accounts/ACC.
        var sql = new List<string>
        {
            "create table ZICCLOUDSYNCINGOBJECT (Z_PK integer primary key, Z_ENT integer, ZIDENTIFIER text, ZHEIGHT integer, ZSUMMARY text, ZTYPEUTI text, ZMEDIA integer, ZFILENAME text, ZMODIFICATIONDATE1 real, ZCREATIONDATE1 real, ZTITLE1 text, ZISPASSWORDPROTECTED integer, ZMARKEDFORDELETION integer, ZATTACHMENT integer, ZMODIFIEDDATE real, ZSIZEHEIGHT integer)",
            "create table ZICNOTEDATA (Z_PK integer primary key, ZNOTE integer, ZDATA blob)",
            "create table Z_PRIMARYKEY (Z_ENT integer, Z_NAME text)",
            "insert into Z_PRIMARYKEY values (1, 'ICAccount')",
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER) values (1, 1, 'ACC')",
        };
        sql.AddRange(rows);
        TestBackup.Sql(b.DeviceFile(Group, "NoteStore.sqlite"), sql.ToArray());
    }

    /// <summary>
    /// ZMEDIA 4 points at the media row below, whose MED and photo.JPG form
    /// Accounts/ACC/Media/MED/photo.JPG.
    /// </summary>
    private const string ImageAttachment = "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZTYPEUTI, ZMEDIA, ZSIZEHEIGHT, ZMODIFIEDDATE) values (3, 5, 'IMG', 'public.jpeg', 4, 100, 600000000)";
    private const string ImageMedia = "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZFILENAME, ZATTACHMENT, ZMODIFIEDDATE) values (4, 11, 'MED', 'photo.JPG', 3, 600000000)";

    /// <summary>
    /// ZICNOTEDATA.ZNOTE links the data to note 2, and Id is that Z_PK as text. ZMARKEDFORDELETION
    /// 1 gives IsDeleted. The attachment path comes from the media row even though the file is
    /// never written.
    /// </summary>
    [Fact]
    public void Notes_DecodesTheNoteTextAndItsAttachmentThroughThePool()
    {
        using var b = new TestBackup();
        AddNoteStore(b,
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZTITLE1, ZMODIFICATIONDATE1, ZCREATIONDATE1, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION) values (2, 12, 'Shopping', 600000000, 590000000, 0, 1)",
            ImageAttachment, ImageMedia,
            "insert into ZICNOTEDATA values (1, 2, " + NoteData("Shopping\nmilk \uFFFC", ("IMG", "public.jpeg")) + ")");

        var rec = b.RunPool(RestoreOptionType.Notes);

        var note = Assert.Single(rec.ItemsOf<NoteInfoWrapper>());
        Assert.Equal(("2", "Shopping", "Shopping\nmilk \uFFFC", "ACC", true, false), (note.Id, note.Title, note.Content, note.Account, note.IsDeleted, note.IsPasswordProtected));
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), note.ModifyTime);
        var a = Assert.Single(note.Attachments);
        Assert.Equal(("IMG", "public.jpeg", "photo.JPG", AttachmentType.Image), (a.Identifier, a.TypeUti, a.FileName, a.Type));
        Assert.Equal(b.DeviceFile(Group, "Accounts/ACC/Media/MED/photo.JPG"), a.LocalPath);
    }

    /// <summary>
    /// DRAW has no media, so the preview whose identifier starts with DRAW supplies a .png under
    /// Accounts/ACC/Previews. TAB's ZSUMMARY becomes its file name, with no path. GONE has no row:
    /// it keeps its identifier with Unknown type. The protected note's data is left undecoded, so
    /// Content is null.
    /// </summary>
    [Fact]
    public void Notes_AttachmentsWithoutMediaUsePreviewOrSummary_AndProtectedDataIsNotDecoded()
    {
        using var b = new TestBackup();
        AddNoteStore(b,
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZTITLE1, ZMODIFICATIONDATE1, ZCREATIONDATE1, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION) values (2, 12, 'Open', 600000000, 600000000, 0, 0)",
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZTITLE1, ZMODIFICATIONDATE1, ZCREATIONDATE1, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION) values (3, 12, 'Secret', 500000000, 500000000, 1, 0)",
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZTYPEUTI) values (4, 5, 'DRAW', 'com.apple.drawing')",
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZHEIGHT) values (5, 6, 'DRAW-1-768x768-0', 768)",
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZTYPEUTI, ZSUMMARY) values (6, 5, 'TAB', 'com.apple.notes.table', 'a b c')",
            "insert into ZICNOTEDATA values (1, 2, " + NoteData("\uFFFC\uFFFC\uFFFC", ("DRAW", "com.apple.drawing"), ("TAB", "com.apple.notes.table"), ("GONE", "public.url")) + ")",
            "insert into ZICNOTEDATA values (2, 3, X'00112233')");

        var rec = b.RunPool(RestoreOptionType.Notes);

        var notes = rec.ItemsOf<NoteInfoWrapper>();
        var open = notes.Find(n => n.Title == "Open").Attachments;
        Assert.Equal(3, open.Count);
        Assert.Equal(("DRAW-1-768x768-0.png", AttachmentType.Image), (open[0].FileName, open[0].Type));
        Assert.Equal(b.DeviceFile(Group, "Accounts/ACC/Previews/DRAW-1-768x768-0.png"), open[0].LocalPath);
        Assert.Equal(("a b c", (string)null), (open[1].FileName, open[1].LocalPath));
        Assert.Equal(("GONE", (string)null, AttachmentType.Unknown), (open[2].Identifier, open[2].FileName, open[2].Type));
        var secret = notes.Find(n => n.Title == "Secret");
        Assert.True(secret.IsPasswordProtected);
        Assert.Null(secret.Content);
    }

    /// <summary>
    /// Id is 7, the body row, not the note's Z_PK 1. The HTML is kept as stored, and ZCREATIONDATE
    /// 0 is 2001-01-01 itself.
    /// </summary>
    [Fact]
    public void Notes_OldNotesDatabaseFallsBackToTheNoteBodyQuery()
    {
        using var b = new TestBackup();
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/Notes/notes.sqlite"),
            "create table ZNOTE (Z_PK integer primary key, ZBODY integer, ZCREATIONDATE real, ZTITLE text)",
            "create table ZNOTEBODY (Z_PK integer primary key, ZOWNER integer, ZCONTENT text)",
            "insert into ZNOTE values (1, 7, 0, 'Old note')",
            "insert into ZNOTEBODY values (7, 1, '<div>old text</div>')");

        var rec = b.RunPool(RestoreOptionType.Notes);

        var note = Assert.Single(rec.ItemsOf<NoteInfoWrapper>());
        Assert.Equal(("7", "Old note", "<div>old text</div>"), (note.Id, note.Title, note.Content));
        Assert.Equal(new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc), note.CreateTime);
    }

    /// <summary>
    /// Items come in Z_PK order here. IMG has no ZFILENAME and gets Unknown type and no path. MED's
    /// file exists, so it has a path. MISSING is typed Pdf from its extension but has no path
    /// because its file was never added. The third report brings overall progress to 1.0.
    /// </summary>
    [Fact]
    public void NotesAttachment_ReportsEachRowWithItsFileWhereTheBackupHasIt()
    {
        using var b = new TestBackup(subFolders: true);
        AddNoteStore(b, ImageAttachment, ImageMedia,
            "insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZIDENTIFIER, ZFILENAME, ZMODIFIEDDATE) values (5, 11, 'MISSING', 'report.pdf', 600000000)");
        b.AddDeviceFile(Group, "Accounts/ACC/Media/MED/photo.JPG");

        var rec = b.RunPool(RestoreOptionType.NotesAttachment);

        var items = rec.ItemsOf<NoteAttachmentInfoWrapper>();
        Assert.Equal(new[] { "IMG", "MED", "MISSING" }, items.ConvertAll(i => i.Identifier));
        Assert.Equal((AttachmentType.Unknown, (string)null), (items[0].Type, items[0].LocalPath));
        Assert.Equal((AttachmentType.Image, b.DeviceFile(Group, "Accounts/ACC/Media/MED/photo.JPG")), (items[1].Type, items[1].LocalPath));
        Assert.Equal(new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc), items[1].Date);
        Assert.Equal((AttachmentType.Pdf, (string)null), (items[2].Type, items[2].LocalPath));
        Assert.Equal(1.0, rec.Progress[2]);
    }
}
