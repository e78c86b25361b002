/*
 * Checks the calendar and reminder readers through the pool on backups built by TestBackup.
 * AddCalendarDb writes one Calendar.sqlitedb that both tests share. The reminder test also adds a
 * Reminders store that is found through a Manifest.db row, and it expects reminders from both
 * sources. Dates are stored as seconds after 2001-01-01 UTC.
 */
using System;
using System.IO;
using iOSBackupAnalysis;
using TS.Foundation.Data;
using TS.Foundation.Data.CalendarData;
using TS.Foundation.Data.Restore;

public class CalendarReminderTests
{
    /// <summary>
    /// 600000000 seconds after 2001-01-01 00:00 UTC: 6944 days plus 38400 seconds, which is 10:40.
    /// </summary>
    private static readonly DateTime Jan6 = new DateTime(2020, 1, 6, 10, 40, 0, DateTimeKind.Utc);

    // Calendar.sqlitedb with one event (entity_type 2) and one reminder (entity_type 3); stored dates count from 2001.
    private static void AddCalendarDb(TestBackup b)
    {
        // The event's start 600000000.5 is expected as exactly Jan6, so the half second is
        // dropped. Its end 600003600 is one hour later, and the reminder's completion_date
        // 600007200 is Jan6 plus two hours.
        TestBackup.Sql(b.DeviceFile("HomeDomain", "Library/Calendar/Calendar.sqlitedb"),
            "create table CalendarItem (ROWID integer primary key, summary text, location_id integer, description text, start_date real, end_date real, completion_date real, start_tz text, all_day integer, status integer, url text, entity_type integer, calendar_id integer)",
            "create table Location (ROWID integer primary key, title text)",
            "create table Calendar (ROWID integer primary key, title text)",
            "insert into Location values (1, 'Office')",
            "insert into Calendar values (1, 'Work')",
            "insert into CalendarItem values (1, 'Meeting', 1, 'Plan', 600000000.5, 600003600, null, 'Europe/Berlin', 1, 2, 'http://example.com', 2, 1)",
            "insert into CalendarItem values (2, 'Buy milk', null, '2 litres', 600000000, null, 600007200, null, 0, 0, null, 3, 1)");
    }

    [Fact]
    public void Calendar_ReportsEachEventThroughThePool()
    {
        using var b = new TestBackup();
        AddCalendarDb(b);

        var rec = b.RunPool(RestoreOptionType.Calendar);

        var e = Assert.Single(rec.ItemsOf<CalendarInfoWrapper>());
        // Location comes from the Location table through location_id 1.
        Assert.Equal(("Meeting", "Office", "Plan", "Europe/Berlin", "http://example.com"), (e.Summary, e.Location, e.Description, e.TimeZone, e.Url));
        Assert.Equal(Jan6, e.StartDate);
        Assert.Equal(Jan6.AddHours(1), e.EndDate);
        // all_day 1 reads as true, and status 2 is kept as the raw number.
        Assert.True(e.AllDay);
        Assert.Equal(2, e.Status);
        // With one event, the first progress report already shows 1.0.
        Assert.Equal(1.0, rec.Progress[0]);
    }

    [Fact]
    public void Reminder_ReadsTheCalendarDbAndFallsBackToTheReminderStoreQuery()
    {
        // Product version 14.2 with subFolders; this backup also carries a Reminders store.
        using var b = new TestBackup(subFolders: true, productVersion: "14.2");
        AddCalendarDb(b);
        const string domain = "AppDomainGroup-group.com.apple.reminders";
        const string store = "Container_v1/Stores/Data-1234.sqlite";
        // Row 1 is the list 'Groceries'. Rows 2 and 3 point to it through ZLIST 1 and become
        // reminders.
        TestBackup.Sql(b.DeviceFile(domain, store),
            "create table ZREMCDOBJECT (Z_PK integer primary key, ZNAME1 text, ZLIST integer, ZTITLE1 text, ZNOTES text, ZDISPLAYDATEDATE real, ZCOMPLETED integer)",
            "insert into ZREMCDOBJECT values (1, 'Groceries', null, null, null, null, null)",
            "insert into ZREMCDOBJECT values (2, null, 1, 'Eggs', 'a dozen', 600000000, 1)",
            "insert into ZREMCDOBJECT values (3, null, 1, 'Bread', null, null, 0)");
        // The stores' names vary, so they are found through the file index.
        TestBackup.Sql(Path.Combine(b.Root, "Manifest.db"),
            "create table Files (fileID text primary key, domain text, relativePath text, flags integer, file blob)",
            $"insert into Files values ('{BackupAnalysisUtilImpl.DeviceFileName2BackupName(domain, store)}', '{domain}', '{store}', 1, null)");

        var rec = b.RunPool(RestoreOptionType.Reminder);

        var items = rec.ItemsOf<ReminderInfoWrapper>();
        // Three reminders: 'Buy milk' from Calendar.sqlitedb, where the entity_type 2 event is
        // left out, plus 'Eggs' and 'Bread' from the store.
        Assert.Equal(3, items.Count);
        var milk = items.Find(r => r.Title == "Buy milk");
        // ListName is the title of Calendar row 1, 'Work'.
        Assert.Equal(("Work", "2 litres", true), (milk.ListName, milk.Notes, milk.Completed));
        Assert.Equal(Jan6.AddHours(2), milk.CompletionDate);
        // In the stores completion_date is the 0/1 ZCOMPLETED flag: it marks completion but is no date.
        var eggs = items.Find(r => r.Title == "Eggs");
        // The list name comes from the row that ZLIST points to. ZDISPLAYDATEDATE 600000000 gives
        // a StartDate of Jan6, and ZCOMPLETED 1 gives Completed true.
        Assert.Equal(("Groceries", "a dozen", true, Jan6), (eggs.ListName, eggs.Notes, eggs.Completed, eggs.StartDate));
        Assert.Equal(default(DateTime), eggs.CompletionDate);
        Assert.False(items.Find(r => r.Title == "Bread").Completed);
        // The third progress report, after all three reminders, is 1.0.
        Assert.Equal(1.0, rec.Progress[2]);
    }
}
