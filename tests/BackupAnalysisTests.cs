/*
 * Exercises the backup readers against small iOS backups that TestBackup builds on disk.
 * BackupInfoAnalysis reads the plists. The pool runs category parsers end to end. Single analysers
 * are driven directly through SynParseData or AsynParseData. Both file-index decoders are checked
 * for the same entries. Each test first writes its SQLite tables and device files, then runs a
 * reader and checks what its callback collected; the using declaration disposes the backup
 * afterwards. ItemCollector and IndexCollector gather parser output, and Mbdb builds a binary
 * Manifest.mbdb byte by byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using iOSBackupAnalysis;
using TS.Foundation;
using TS.Foundation.Data.Bookmark;
using TS.Foundation.Data.Contact;
using TS.Foundation.Data.Media;
using TS.Foundation.Data.Photo;
using TS.Foundation.Data.Restore;

public class BackupAnalysisTests
{
    /// <summary>
    /// Runs with binaryManifest true and false, and every expected value is the same in both cases.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BackupInfoIsReadFromBothPlists(bool binaryManifest)
    {
        using var backup = new TestBackup(binaryManifest: binaryManifest);
        var info = new BackupInfoAnalysis();

        Assert.True(info.Parse(backup.Root));
        // The name is expected to be the backup folder's own name, not a value taken from a plist.
        Assert.Equal(Path.GetFileName(backup.Root), info.GetName());
        Assert.Equal("10.0", info.GetVersion());
        Assert.Equal("Test iPhone", info.GetDisplay());
        Assert.Equal("+1 555 0100", info.GetPhone());
        Assert.Equal("iPhone10,3", info.GetProductType());
        Assert.Equal("12.1", info.GetProductVersion());
        Assert.Equal("SERIAL0001", info.GetSerial());
        // GetDate is compared after ToUniversalTime, so the check passes whatever DateTimeKind
        // GetDate returns, as long as it names 12:00 UTC on 1 May 2020.
        Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc), info.GetDate().ToUniversalTime());
        Assert.False(info.IsEncrypted());
    }

    [Fact]
    public void BackupWithoutManifestIsNotParsed()
    {
        using var backup = new TestBackup();
        // Without Manifest.plist, Parse is expected to return false.
        File.Delete(Path.Combine(backup.Root, "Manifest.plist"));

        var info = new BackupInfoAnalysis();
        Assert.False(info.Parse(backup.Root));
        // Even though Parse returned false, GetProductVersion still gives 12.1, so values already
        // read stay readable after the failure.
        Assert.Equal("12.1", info.GetProductVersion());
    }

    /// <summary>
    /// Runs with and without subFolders, so the bookmark database must be found in both ways
    /// TestBackup can store device files.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SafariBookmarksCarryTheirFolderAsLocation(bool subFolders)
    {
        using var backup = new TestBackup(subFolders);
        // Row 1 is the folder 'Work' with two children, and it holds 'Docs'; 'Home' sits at parent
        // 0. The folder row has an empty URL.
        TestBackup.Sql(backup.DeviceFile("HomeDomain", "Library/Safari/Bookmarks.db"),
            "create table bookmarks (id integer primary key, dav_generation int, title text, parent int, url text, num_children int)",
            "insert into bookmarks values (1, 0, 'Work', 0, '', 2)",
            "insert into bookmarks values (2, 0, 'Docs', 1, 'https://docs.example', 0)",
            "insert into bookmarks values (3, 0, 'Home', 0, 'https://home.example', 0)");

        var recorder = backup.RunPool(RestoreOptionType.Bookmark);

        // ToDictionary throws on a repeated name, so each title must be reported only once.
        var bookmarks = recorder.ItemsOf<BookmarkInfoWrapper>().ToDictionary(b => b.Name);
        // Two items, not three: the folder row is not reported as a bookmark of its own.
        Assert.Equal(2, bookmarks.Count);
        Assert.Equal("https://docs.example", bookmarks["Docs"].Url);
        Assert.Equal("Work", bookmarks["Docs"].Location);
        // A bookmark whose parent is 0 is given the location "Root".
        Assert.Equal("Root", bookmarks["Home"].Location);
    }

    [Fact]
    public void PhotoAlbumsHoldThePhotosFoundInTheBackup()
    {
        using var backup = new TestBackup(subFolders: true);
        // Asset 1 is linked to album 7 ('Trip') through the join table. Assets 2 and 4 have
        // ZFAVORITE 1, asset 4 has a non-zero ZTRASHEDDATE, and asset 3 gets no file in the
        // backup.
        TestBackup.Sql(backup.DeviceFile("CameraRollDomain", "Media/PhotoData/Photos.sqlite"),
            // A real file's order: Core Data's own tables come before the assets-to-albums join table.
            "create table Z_PRIMARYKEY (Z_ENT integer primary key, Z_NAME varchar, Z_SUPER integer, Z_MAX integer)",
            "create table Z_METADATA (Z_VERSION integer primary key, Z_UUID varchar(255), Z_PLIST blob)",
            "create table ZGENERICALBUM (Z_PK integer primary key, ZTITLE text, ZUUID text, ZKIND int)",
            "create table Z_26ASSETS (Z_26ALBUMS int, Z_3ASSETS int, Z_FOK_3ASSETS int)",
            "create table ZGENERICASSET (Z_PK integer primary key, ZDIRECTORY text, ZFILENAME text, ZSORTTOKEN real, ZSAVEDASSETTYPE int, ZKINDSUBTYPE int, ZKIND int, ZTRASHEDDATE real, ZFAVORITE int, ZDURATION real)",
            "insert into ZGENERICALBUM values (7, 'Trip', 'UUID-TRIP', 2)",
            "insert into Z_26ASSETS values (7, 1, 1)",
            "insert into ZGENERICASSET values (1, 'DCIM/100APPLE', 'IMG_0001.JPG', 600000000, 3, 0, 0, 0, 0, 0)",
            "insert into ZGENERICASSET values (2, 'DCIM/100APPLE', 'IMG_0002.MOV', 600000100, 0, 0, 1, 0, 1, 4.5)",
            "insert into ZGENERICASSET values (3, 'DCIM/100APPLE', 'IMG_0003.JPG', 600000200, 3, 0, 0, 0, 0, 0)",
            "insert into ZGENERICASSET values (4, 'DCIM/100APPLE', 'IMG_0004.JPG', 600000300, 3, 0, 0, 600000500.125, 1, 0)");
        // Only these three files exist; IMG_0003.JPG stays missing and is expected in no album.
        backup.AddDeviceFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG");
        backup.AddDeviceFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0002.MOV");
        backup.AddDeviceFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0004.JPG");

        var albums = backup.RunPool(RestoreOptionType.Photo).ItemsOf<PhotoAlbum>().ToDictionary(a => a.AlbumName);

        // Four albums: the three built-in ones plus the custom 'Trip' from ZGENERICALBUM.
        Assert.Equal(new[] { "Camera Roll", "Favorites", "Recently Deleted", "Trip" }, albums.Keys.OrderBy(k => k));
        // The trash date puts IMG_0004 only into Recently Deleted; although it is a favourite, it
        // is not expected in Favorites.
        Assert.Equal("IMG_0004.JPG", Assert.Single(albums["Recently Deleted"].Photos).Title);
        Assert.Equal("IMG_0001.JPG", Assert.Single(albums["Trip"].Photos).Title);
        Assert.Equal(PhotoAlbumType.Custom, albums["Trip"].AlbumType);
        // Camera Roll holds only the video. IMG_0001, with ZSAVEDASSETTYPE 3, is not in it, and
        // neither is the trashed IMG_0004.
        var video = Assert.Single(albums["Camera Roll"].Photos);
        Assert.Equal(UniformType.Video, video.UniformType);
        // ZSORTTOKEN counts seconds from 2001-01-01 UTC. Adding 978307200, the Unix time of that
        // day, gives 1578307300 Unix seconds.
        Assert.Equal(978307200L + 600000100L, video.DateCreated);
        // Assert.Same requires the Favorites entry to be the very object held by Camera Roll, not
        // an equal copy.
        Assert.Same(video, Assert.Single(albums["Favorites"].Photos));
    }

    [Fact]
    public void CustomizedBackupIsReadFromItsOwnFiles()
    {
        using var backup = new TestBackup();
        // In this layout each category reads its own file under the backup root: XML for contacts
        // and bookmarks, and ts_*.db databases whose media sit in the Photos, Music and Videos
        // folders.
        WriteXml(Path.Combine(backup.Root, "Contacts", "Contacts.xml"), new List<ContactInfoWrapper>
        {
            new ContactInfoWrapper { FirstName = "Ann", PhoneNumbers = new List<PhoneNumberInfoWrapper> { new PhoneNumberInfoWrapper { Number = "5550100", Type = "Mobile" } } },
        });
        // The folder 'News' has key f1, and both bookmarks point to it through Parent.
        WriteXml(Path.Combine(backup.Root, "Bookmarks", "Bookmarks.xml"), new List<BookmarkInfoWrapper>
        {
            new BookmarkInfoWrapper { Name = "News", IsFolder = true, Key = "f1", Parent = "" },
            new BookmarkInfoWrapper { Name = "Paper", Url = "https://paper.example", Key = "b1", Parent = "f1" },
            new BookmarkInfoWrapper { Name = "Radio", Url = "https://radio.example", Key = "b2", Parent = "f1" },
        });
        // Photo 10 belongs to album U1 through AlbumAsset, and its 3-byte file p10.jpg in Photos
        // matches Size 3.
        TestBackup.Sql(Path.Combine(backup.Root, "ts_photo.db"),
            "create table AlbumInfo (ID int, Title text, UUID text, Type int)",
            "create table AlbumAsset (AlbumUUID text, PhotoID int)",
            "create table PhotoInfo (ID int, Filename text, Title text, Size int, PhotoType int, AlbumTypes int, Datetime int, UniformType int, Duration real)",
            "insert into AlbumInfo values (1, 'Holiday', 'U1', 5)",
            "insert into AlbumAsset values ('U1', 10)",
            "insert into PhotoInfo values (10, 'p10.jpg', 'Beach', 3, 0, 5, 0, 0, 0)");
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(backup.Root, "Photos")).FullName, "p10.jpg"), new byte[3]);
        // The music and video databases share one schema, so the same rows go into each, with the
        // folder name in the playlist title.
        foreach (var (db, folder) in new[] { ("ts_music.db", "Music"), ("ts_video.db", "Videos") })
        {
            TestBackup.Sql(Path.Combine(backup.Root, db),
                "create table PlayListInfo (ID int, Title text, IndexValue int, Total int)",
                "create table PlayListAsset (MediaID int, PlayListID int)",
                "create table mediaInfo (ID int, Filename text, Title text, Size int, Duration real, Album text, Artist text, MediaType int, FileExtendName text)",
                "insert into PlayListInfo values (4, 'List " + folder + "', 0, 1)",
                "insert into PlayListAsset values (9, 4)",
                "insert into mediaInfo values (9, 'm9', 'Song', 10, 61.5, 'Album', 'Artist', 0, 'mp3')");
            // The media file m9 is 10 bytes long, matching Size 10 in mediaInfo.
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(backup.Root, folder)).FullName, "m9"), new byte[10]);
        }

        var recorder = backup.RunPool(RestoreOptionType.AddrBook, RestoreOptionType.Bookmark, RestoreOptionType.Photo, RestoreOptionType.Music, RestoreOptionType.Video);
        // Every database the readers opened is closed again.
        Assert.Empty(backup.OpenFiles());

        var contact = Assert.Single(recorder.ItemsOf<ContactInfoWrapper>());
        // The XML Type 'Mobile' comes back as the phone number's Label.
        Assert.Equal("Mobile", contact.PhoneNumbers[0].Label);
        Assert.All(recorder.ItemsOf<BookmarkInfoWrapper>(), b => Assert.Equal("News", b.Location));
        // Each Steps entry starts with the category and a space. For Bookmark the counts run 1/2
        // and 2/2, so the folder is not among the counted items.
        var bookmark = RestoreOptionType.Bookmark + " ";
        Assert.Equal(new[] { bookmark + "1/2", bookmark + "2/2" }, recorder.Steps.Where(s => s.StartsWith(bookmark)));
        var photo = Assert.Single(Assert.Single(recorder.ItemsOf<PhotoAlbum>()).Photos);
        Assert.Equal("Beach", photo.Title);
        // Path is expected to equal the title 'Beach', not the file name p10.jpg.
        Assert.Equal("Beach", photo.Path);
        // Sorting by name keeps the check independent of the order in which the music and video
        // parsers report.
        var playlists = recorder.ItemsOf<DeviceMediaPlaylist>().OrderBy(p => p.Name).ToList();
        Assert.Equal(new[] { "List Music", "List Videos" }, playlists.Select(p => p.Name));
        Assert.All(playlists, p => Assert.Equal("Song", Assert.Single(p.Medias).Title));
    }

    [Fact]
    public void CustomizedDatabasesWithRepeatedOrMissingKeysAreStillRead()
    {
        using var backup = new TestBackup();
        // Sql returns the database path. Both databases are then copied, so every album UUID and
        // playlist ID appears in two files.
        var photoDb = TestBackup.Sql(Path.Combine(backup.Root, "ts_photo.db"),
            "create table AlbumInfo (ID int, Title text, UUID text, Type int)",
            "create table AlbumAsset (AlbumUUID text, PhotoID int)",
            "create table PhotoInfo (ID int, Filename text, Title text, Size int, PhotoType int, AlbumTypes int, Datetime int, UniformType int)",
            "insert into AlbumInfo values (1, 'Holiday', 'U1', 5), (2, 'No UUID', null, 5)",
            "insert into AlbumAsset values ('U1', 10)",
            "insert into PhotoInfo values (10, 'p10.jpg', 'Beach', 3, 0, 5, 0, 0)");
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(backup.Root, "Photos")).FullName, "p10.jpg"), new byte[3]);
        var musicDb = TestBackup.Sql(Path.Combine(backup.Root, "ts_music.db"),
            "create table PlayListInfo (ID int, Title text)",
            "create table PlayListAsset (MediaID int, PlayListID int)",
            "create table mediaInfo (ID int, Filename text, Title text, Size int, Duration real, Album text, Artist text, MediaType int, FileExtendName text)",
            "insert into PlayListInfo values (4, 'List')",
            "insert into PlayListAsset values (9, 4)",
            "insert into mediaInfo values (9, 'm9', 'Song', 1, 0, null, null, 0, 'mp3')");
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(backup.Root, "Music")).FullName, "m9"), new byte[1]);
        var photoCopy = Path.Combine(backup.Root, "copy_photo.db");
        var musicCopy = Path.Combine(backup.Root, "copy_music.db");
        File.Copy(photoDb, photoCopy);
        File.Copy(musicDb, musicCopy);

        // Two databases holding the same album UUID and playlist ID, and an album without a UUID.
        var photos = new ItemCollector();
        // The parsers are driven directly with both paths. This ItemCollector does not block, so
        // OnBegin returns at once.
        new TSPhotoBackupAnalysis().SynParseData(new List<string> { photoDb, photoCopy }, photos, null);
        var music = new ItemCollector();
        new TSMediaAnalysis(RestoreOptionType.Music).SynParseData(new List<string> { musicDb, musicCopy }, music, null);

        // Assert.Single: the repeated album U1 yields one album, and the album with a null UUID
        // yields none.
        Assert.Equal("Holiday", Assert.Single(photos.Items.Cast<PhotoAlbum>()).AlbumName);
        Assert.Equal("List", Assert.Single(music.Items.Cast<DeviceMediaPlaylist>()).Name);
    }

    [Fact]
    public void AnalyzerOnItsOwnThreadIsAnalysingWhileItsWorkerWaits()
    {
        using var backup = new TestBackup();
        var db = TestBackup.Sql(backup.DeviceFile("HomeDomain", "Library/Safari/Bookmarks.db"),
            "create table bookmarks (id integer primary key, title text, parent int, url text, num_children int, dav_generation int)");
        // blockInBegin keeps the worker inside OnBegin until Release is set.
        var callback = new ItemCollector(blockInBegin: true);
        var safari = new SafariAnalysis();

        // AsynParseData is expected to return before the parse ends, with OnBegin called on the
        // worker thread.
        safari.AsynParseData(new List<string> { db }, callback, null);
        // Begun shows the worker has reached OnBegin; the 10-second limit keeps the test from
        // hanging.
        Assert.True(callback.Begun.Wait(TimeSpan.FromSeconds(10)));
        // The worker is blocked in OnBegin, not running, and still analysing.
        Assert.True(safari.IsAnalysing());
        // Setting Release lets OnBegin return. The table has no rows, so the parse can finish and
        // IsAnalysing turns false.
        callback.Release.Set();
        Assert.True(SpinWait.SpinUntil(() => !safari.IsAnalysing(), TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void FileIndexDecodersReportEveryDomainAndPath()
    {
        using var backup = new TestBackup();
        // Row c has flags 2 and is in neither expected list; only rows a and b, with flags 1, are
        // reported.
        var manifestDb = TestBackup.Sql(Path.Combine(backup.Root, "Manifest.db"),
            "create table Files (fileID text, domain text, relativePath text, flags int, file blob)",
            "insert into Files values ('a', 'HomeDomain', 'Library/SMS/sms.db', 1, null)",
            "insert into Files values ('b', 'AppDomain-com.example', 'Documents/a.pdf', 1, null)",
            "insert into Files values ('c', 'HomeDomain', 'Library', 2, null)");
        var mbdb = Path.Combine(backup.Root, "Manifest.mbdb");
        // The binary index lists the same two files as rows a and b.
        File.WriteAllBytes(mbdb, Mbdb(("HomeDomain", "Library/SMS/sms.db"), ("AppDomain-com.example", "Documents/a.pdf")));

        // The factory picks the decoder from the file it is given: Manifest.db gets the SQLite
        // decoder and Manifest.mbdb the binary one.
        var sqliteDecoder = mbdbFactory.CreateMbdbDecode(manifestDb);
        var binaryDecoder = mbdbFactory.CreateMbdbDecode(mbdb);

        Assert.IsType<mbdbcodecSqlite>(sqliteDecoder);
        Assert.IsType<mbdbcodec>(binaryDecoder);
        var expected = new[] { "HomeDomain-Library/SMS/sms.db", "AppDomain-com.example-Documents/a.pdf" };
        // Entries arrive as domain-path in the order of the index, and both decoders must match.
        Assert.Equal(expected, Decode(sqliteDecoder, manifestDb));
        Assert.Equal(expected, Decode(binaryDecoder, mbdb));
    }

    [Fact]
    public void PoolReportsEachCategoryAndEndsOnce()
    {
        using var backup = new TestBackup();
        TestBackup.Sql(backup.DeviceFile("HomeDomain", "Library/Safari/Bookmarks.db"),
            "create table bookmarks (id integer primary key, title text, parent int, url text, num_children int, dav_generation int)",
            "insert into bookmarks values (1, 'A', 0, 'https://a.example', 0, 0)",
            "insert into bookmarks values (2, 'B', 0, 'https://b.example', 0, 0)");

        var pool = new BackupAnalysisPoolImpl();
        var recorder = new PoolRecorder();
        // WiFi has no parser: it ends at once, and the pool still reaches OnAllAnalysisDone.
        pool.AsynParseData(backup.Root, new[] { RestoreOptionType.Bookmark, RestoreOptionType.Calendar, RestoreOptionType.WiFi }, recorder);
        // Waits up to 60 seconds for Done while the three categories run.
        Assert.True(recorder.Done.Wait(TimeSpan.FromSeconds(60)));

        // OnAllAnalysisDone fires exactly once, even with three categories.
        Assert.Equal(1, recorder.AllDoneCount);
        foreach (var type in new[] { RestoreOptionType.Bookmark, RestoreOptionType.Calendar })
        {
            // For each category that has a parser, its begin event is recorded before its end
            // event.
            Assert.True(recorder.Events.IndexOf("begin " + type) < recorder.Events.IndexOf("end " + type));
        }
        Assert.Contains("end " + RestoreOptionType.WiFi, recorder.Events);
        // One receive per bookmark row, two in all.
        Assert.Equal(2, recorder.Events.Count(e => e == "receive " + RestoreOptionType.Bookmark));
        Assert.All(recorder.Progress, p => Assert.InRange(p, 0.0, 1.0));
        // After the run, the overall progress is 1.0 to three decimal places.
        Assert.Equal(1.0, pool.GetAllProgress(), 3);
        // Assert.Throws needs exactly System.Exception, not a subclass. Asking for Bookmark
        // together with RO_Safari in one request is expected to throw it.
        Assert.Throws<Exception>(() => new BackupAnalysisPoolImpl().AsynParseData(backup.Root,
            new[] { RestoreOptionType.Bookmark, RestoreOptionType.RO_Safari }, new PoolRecorder()));
    }

    /// <summary>
    /// Serializes the list as a List&lt;T&gt; XML document, which is the form the customized
    /// backup's contacts and bookmarks are read from; the folder is created first so File.Create
    /// can open the path.
    /// </summary>
    private static void WriteXml<T>(string path, List<T> list)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var stream = File.Create(path);
        new XmlSerializer(typeof(List<T>)).Serialize(stream, list);
    }

    /// <summary>
    /// Runs one decoder over an index file and returns each reported entry as "domain-path".
    /// </summary>
    private static List<string> Decode(IDecodeMbdb decoder, string file)
    {
        var callback = new IndexCollector();
        decoder.decode(file, callback);
        return callback.Entries;
    }

    /// <summary>
    /// A Manifest.mbdb: a 6-byte header, then per file five length-prefixed strings, a 40-byte block
    /// whose last byte counts the property pairs that follow.
    /// </summary>
    private static byte[] Mbdb(params (string domain, string path)[] files)
    {
        // The header is "mbdb" followed by the bytes 5 and 0.
        var bytes = new List<byte>(Encoding.ASCII.GetBytes("mbdb"));
        bytes.AddRange(new byte[] { 5, 0 });
        foreach (var (domain, path) in files)
        {
            // The three nulls after domain and path are written as 0xFFFF, a length with no data
            // after it.
            foreach (var text in new[] { domain, path, null, null, null })
            {
                if (null == text)
                {
                    bytes.AddRange(new byte[] { 0xFF, 0xFF });
                    continue;
                }
                var data = Encoding.UTF8.GetBytes(text);
                // Lengths are 16-bit big-endian: "HomeDomain", 10 bytes, gives 0x00 0x0A.
                bytes.Add((byte)(data.Length >> 8));
                bytes.Add((byte)data.Length);
                bytes.AddRange(data);
            }
            var block = new byte[40];
            // The block's last byte is 1, so exactly one property pair follows it.
            block[39] = 1;
            bytes.AddRange(block);
            // The single pair: key "k" and value "v", each with a 2-byte length of 1.
            bytes.AddRange(new byte[] { 0, 1, (byte)'k', 0, 1, (byte)'v' });
        }
        return bytes.ToArray();
    }

    /// <summary>
    /// Collects what one parser reports; it can hold the parser's worker in OnBegin until Release is set.
    /// </summary>
    private class ItemCollector : IBackupAnalysisCallback
    {
        /// <summary>
        /// Reported data in the order OnReceive received it.
        /// </summary>
        public readonly List<object> Items = new List<object>();
        public readonly ManualResetEventSlim Begun = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Release;

        public ItemCollector(bool blockInBegin = false)
        {
            // Release starts set unless blockInBegin is true, so by default OnBegin does not wait.
            Release = new ManualResetEventSlim(!blockInBegin);
        }

        public void OnBegin(RestoreOptionType type)
        {
            // Begun is set before the wait, so the test can tell that the worker is inside
            // OnBegin.
            Begun.Set();
            Release.Wait();
        }

        public void OnEnd(RestoreOptionType type) { }

        /// <summary>
        /// process and total are ignored; only the reported object is kept.
        /// </summary>
        public void OnReceive(RestoreOptionType type, object data, uint process, uint total) => Items.Add(data);
    }

    private class IndexCollector : IMbdbDecodeCallback
    {
        public readonly List<string> Entries = new List<string>();

        public int OnMbdbDecode(ulong process, ulong total, string domain, string path)
        {
            Entries.Add(domain + "-" + path);
            // Returning 0 lets decoding go on, so every entry of the index is collected.
            return 0;
        }
    }
}
