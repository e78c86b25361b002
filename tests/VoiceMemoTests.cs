/*
 * Builds a test backup holding both the app-group and the older MediaDomain Voice Memos databases.
 * It then runs the VoiceMemo restore over that backup and checks that rows from both tables come
 * out with labels, durations, dates and paths pointing into the backup.
 */
using System;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;

public class VoiceMemoTests
{
    [Fact]
    public void VoiceMemo_ReadsBothTablesAndMapsZPathToTheFileInTheBackup()
    {
        using var b = new TestBackup();
        // The expected local paths below are built from this same domain name.
        const string group = "AppDomainGroup-group.com.apple.VoiceMemos.shared";
        TestBackup.Sql(b.DeviceFile(group, "Recordings/CloudRecordings.db"),
            "create table ZCLOUDRECORDING (Z_PK integer primary key, ZDATE real, ZDURATION real, ZCUSTOMLABEL text, ZPATH text)",
            "insert into ZCLOUDRECORDING values (1, 600000000, 2.5, 'Street', '20200106 104000.m4a')",
            "insert into ZCLOUDRECORDING values (2, 500000000, 3, null, '/private/var/mobile/Containers/Shared/AppGroup/0A1B/Recordings/a.m4a')");
        // The old database has only ZRECORDING, so its first query fails and the second one runs.
        TestBackup.Sql(b.DeviceFile("MediaDomain", "Media/Recordings/Recordings.db"),
            "create table ZRECORDING (Z_PK integer primary key, ZDATE real, ZDURATION real, ZCUSTOMLABEL text, ZPATH text)",
            "insert into ZRECORDING values (1, 400000000, 1.25, 'Old', '/var/mobile/Media/Recordings/old.m4a')");

        var rec = b.RunPool(RestoreOptionType.VoiceMemo);

        var memos = rec.ItemsOf<VoiceMemoInfoWrapper>();
        Assert.Equal(3, memos.Count);
        var street = memos.Find(m => m.Label == "Street");
        // ZDURATION seconds become milliseconds, so 2.5 gives 2500, and ZDATE must decode to
        // exactly this UTC time.
        Assert.Equal((2500L, new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc)), (street.Duration, street.Date));
        Assert.Equal(b.DeviceFile(group, "Recordings/20200106 104000.m4a"), street.LocalPath);
        // From a full container path, only the part from Recordings on is kept, under the group
        // domain.
        Assert.Equal(b.DeviceFile(group, "Recordings/a.m4a"), memos.Find(m => m.Label == null).LocalPath);
        var old = memos.Find(m => m.Label == "Old");
        // The leading /var/mobile is dropped, and the rest maps into MediaDomain; 1.25 seconds
        // gives 1250.
        Assert.Equal((1250L, b.DeviceFile("MediaDomain", "Media/Recordings/old.m4a")), (old.Duration, old.LocalPath));
    }
}
