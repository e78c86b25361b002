using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Claunia.PropertyList;
using iOSBackupAnalysis;
using TS.Foundation;
using TS.Foundation.Data.Restore;

// BackupAnalysisPoolImpl caps the process's thread pool at 5 threads, and each pool test blocks one while it
// waits, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A backup folder built in a temp folder: Info.plist, Manifest.plist, and device files stored under
/// their hashed names, flat or in the iOS 10 two-character subfolders.
/// </summary>
public sealed class TestBackup : IDisposable
{
    public readonly string Root;
    private readonly bool m_subFolders;

    public TestBackup(bool subFolders = false, string productVersion = "12.1", bool binaryManifest = true)
    {
        Root = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        m_subFolders = subFolders;
        if (subFolders)
        {
            foreach (var dir in new[] { "3d", "88", "e0" })
            {
                Directory.CreateDirectory(Path.Combine(Root, dir));
            }
        }

        var info = new NSDictionary();
        info.Add("Device Name", "Test iPhone");
        info.Add("Display Name", "Test iPhone");
        info.Add("Phone Number", "+1 555 0100");
        info.Add("Product Type", "iPhone10,3");
        info.Add("Product Version", productVersion);
        info.Add("Serial Number", "SERIAL0001");
        info.Add("Last Backup Date", new NSDate(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc)));
        PropertyListParser.SaveAsXml(info, new FileInfo(Path.Combine(Root, "Info.plist")));

        var lockdown = new NSDictionary();
        lockdown.Add("ProductVersion", productVersion);
        lockdown.Add("ProductType", "iPhone10,3");
        lockdown.Add("SerialNumber", "SERIAL0001");
        lockdown.Add("DeviceName", "Test iPhone");
        var manifest = new NSDictionary();
        manifest.Add("Version", "10.0");
        manifest.Add("Date", new NSDate(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc)));
        manifest.Add("IsEncrypted", false);
        manifest.Add("Lockdown", lockdown);
        var manifestFile = new FileInfo(Path.Combine(Root, "Manifest.plist"));
        if (binaryManifest)
        {
            PropertyListParser.SaveAsBinary(manifest, manifestFile);
        }
        else
        {
            PropertyListParser.SaveAsXml(manifest, manifestFile);
        }
    }

    /// <summary>
    /// Where the backup stores the device file domain-relativePath; its folder is created.
    /// </summary>
    public string DeviceFile(string domain, string relativePath)
    {
        var name = BackupAnalysisUtilImpl.DeviceFileName2BackupName(domain, relativePath);
        var path = m_subFolders ? Path.Combine(Root, name.Substring(0, 2), name) : Path.Combine(Root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        return path;
    }

    /// <summary>
    /// Writes a device file with the given bytes and returns its path in the backup.
    /// </summary>
    public string AddDeviceFile(string domain, string relativePath, byte[] content = null)
    {
        var path = DeviceFile(domain, relativePath);
        File.WriteAllBytes(path, content ?? new byte[] { 1, 2, 3 });
        return path;
    }

    /// <summary>
    /// Runs SQL statements against a SQLite database, creating it.
    /// </summary>
    public static string Sql(string dbPath, params string[] statements)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
        using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dbPath }.ToString()))
        {
            connection.Open();
            foreach (var statement in statements)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = statement;
                    command.ExecuteNonQuery();
                }
            }
        }
        return dbPath;
    }

    /// <summary>
    /// Runs the pool on this backup for the given categories and waits for OnAllAnalysisDone.
    /// </summary>
    public PoolRecorder RunPool(params RestoreOptionType[] types)
    {
        var recorder = new PoolRecorder();
        new BackupAnalysisPoolImpl().AsynParseData(Root, types, recorder);
        Assert.True(recorder.Done.Wait(TimeSpan.FromSeconds(60)), "the pool never reached OnAllAnalysisDone");
        return recorder;
    }

    /// <summary>
    /// The files under this backup that the test process holds open (Linux: /proc/self/fd).
    /// </summary>
    public List<string> OpenFiles()
    {
        var open = new List<string>();
        foreach (var fd in new DirectoryInfo("/proc/self/fd").GetFileSystemInfos())
        {
            try
            {
                if (fd.LinkTarget?.StartsWith(Root) == true)
                {
                    open.Add(fd.LinkTarget);
                }
            }
            catch (IOException)
            {
            }
        }
        return open;
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>
/// Records what the pool reports.
/// </summary>
public sealed class PoolRecorder : IBackupAnalysisPoolCallback
{
    public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
    public readonly List<string> Events = new List<string>();
    public readonly List<object> Items = new List<object>();
    public readonly List<double> Progress = new List<double>();
    public readonly List<string> Steps = new List<string>();
    public int AllDoneCount;

    public void OnBegin(RestoreOptionType type) { lock (this) Events.Add("begin " + type); }

    public void OnEnd(RestoreOptionType type) { lock (this) Events.Add("end " + type); }

    public void OnReceive(RestoreOptionType type, object data, uint process, uint total, double allProcess)
    {
        lock (this)
        {
            Events.Add("receive " + type);
            Items.Add(data);
            Progress.Add(allProcess);
            Steps.Add(type + " " + process + "/" + total);
        }
    }

    public void OnAllAnalysisDone()
    {
        Interlocked.Increment(ref AllDoneCount);
        Done.Set();
    }

    public List<T> ItemsOf<T>()
    {
        lock (this)
        {
            return Items.FindAll(item => item is T).ConvertAll(item => (T)item);
        }
    }
}
