/*
 * Drives AutoUpdateManager against an UpdateServerStub on a free loopback port. Each test gets a
 * temporary folder whose ts_config.json points the manager at the server and an installed version.
 * Handlers record check error codes, download begins, progress and finished events. Dispose
 * removes the handlers, stops the server and deletes the files, so events from one test's manager
 * object do not land in another's queues.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TSCommon;
using UpdateServer;
using Xunit;

// Through AutoUpdateManager against the stand-in update server (stubs/UpdateServer), over loopback HTTP.
public class AutoUpdateManagerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("upd").FullName;
    private readonly UpdateServerStub _server = new UpdateServerStub(UpdateServerStub.FreePort());
    private readonly AutoUpdateManager _manager = AutoUpdateManager.Instance();
    /// <summary>
    /// The 600 000 bytes count 0 to 255 over and over, so any lost or reordered chunk changes the
    /// content. At the server's default 16 KB chunks the transfer takes 37 writes.
    /// </summary>
    private readonly byte[] _installer = Enumerable.Range(0, 600_000).Select(i => (byte)i).ToArray();
    /// <summary>
    /// Concurrent queues, since the handlers can be raised off the test's thread.
    /// </summary>
    private readonly ConcurrentQueue<int> _checks = new ConcurrentQueue<int>();
    private readonly ConcurrentQueue<DownloadProgressEventArgs> _progress = new ConcurrentQueue<DownloadProgressEventArgs>();
    private readonly ConcurrentQueue<DownloadFinishedEventArgs> _finished = new ConcurrentQueue<DownloadFinishedEventArgs>();
    /// <summary>
    /// Cancel_StopsTheDownload checks that this file does not exist; Dispose deletes it if it is
    /// left behind.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), "UpdateCom", "setup.exe");
    private int _begins;

    public AutoUpdateManagerTests()
    {
        // Product id 7 is at 2.1.0, above the default installed version 2.0.5 that UseServer
        // writes.
        _server.Products["7"] = new UpdateProduct { Version = "2.1.0", WhatsNew = "New things.", Installer = _installer };
        _server.Start();
        UseServer(_server.BaseUrl);
        _manager.CheckFinishedValidEvent += OnCheck;
        _manager.DownloadBeginHandler += OnBegin;
        _manager.DownloadProgressHandler += OnProgress;
        _manager.DownloadFinishedHandler += OnFinished;
    }

    public void Dispose()
    {
        _manager.CheckFinishedValidEvent -= OnCheck;
        _manager.DownloadBeginHandler -= OnBegin;
        _manager.DownloadProgressHandler -= OnProgress;
        _manager.DownloadFinishedHandler -= OnFinished;
        _server.Dispose();
        Directory.Delete(_dir, true);
        if (File.Exists(_file)) File.Delete(_file);
    }

    private void OnCheck(object s, CheckFinishedEventArgs e) => _checks.Enqueue(e.ErrorCode);
    private void OnBegin(object s, EventArgs e) => _begins++;
    private void OnProgress(object s, DownloadProgressEventArgs e) => _progress.Enqueue(e);
    private void OnFinished(object s, DownloadFinishedEventArgs e) => _finished.Enqueue(e);

    private void UseServer(string url, string installed = "2.0.5")
    {
        _manager.ConfigPath = Path.Combine(_dir, "ts_config.json");
        // Rewriting the file changes only the server url and installed version, which lets a test
        // replace the constructor's settings.
        File.WriteAllText(_manager.ConfigPath, "{\"common\":{\"product_name\":\"Test\"},\"syvalin_updater\":{\"update_server\":\""
            + url + "\",\"current_version\":\"" + installed + "\"}}");
    }

    [Theory]
    [InlineData("2.0.5", true)]
    [InlineData("2.1.0", false)]
    public async Task CheckUpdate_ComparesServerVersionWithInstalledSetting(string installed, bool canUpdate)
    {
        UseServer(_server.BaseUrl, installed);
        // A single 0 in the check queue marks a successful check. An update is expected only when
        // the installed version is below the server's 2.1.0.
        await _manager.CheckUpdate("7", "en-US");

        Assert.Equal(new[] { 0 }, _checks);
        Assert.Equal(canUpdate, _manager.IsCanUpdate());
        var info = _manager.GetUpdateInfo();
        Assert.Equal("2.1.0", info["Version"]);
        Assert.Equal("New things.", info["What's News"]);
        // The window's fallback parse of the release date.
        DateTime.ParseExact(info["Release Date"].Split(',')[1].Trim(), "d MMM yyyy HH:mm:ss GMT", CultureInfo.InvariantCulture);
    }

    [Fact]
    public async Task CheckUpdate_ServerUnreachable_Fails()
    {
        // A newly probed free port has no listener, so the request is refused and the check
        // reports 1.
        UseServer("http://127.0.0.1:" + UpdateServerStub.FreePort() + "/");
        await _manager.CheckUpdate("7", "en-US");

        Assert.Equal(new[] { 1 }, _checks);
        Assert.False(_manager.IsCanUpdate());
        Assert.Empty(_manager.GetUpdateInfo());
    }

    [Fact]
    public async Task Download_ReportsProgress_AndFinishesWithTheFile()
    {
        await _manager.CheckUpdate("7", "en-US");
        await _manager.Download();

        Assert.Equal(1, _begins);
        // There must be several progress events, each with the full size as total, and the last
        // must reach the full size.
        Assert.True(_progress.Count > 1);
        Assert.All(_progress, p => Assert.Equal(_installer.Length, p.TotalSize));
        Assert.Equal(_installer.Length, _progress.Last().DownloadSize);
        var done = Assert.Single(_finished);
        Assert.Equal(0, done.ErrorCode);
        Assert.Equal(_installer, File.ReadAllBytes(done.FilePath));
    }

    [Fact]
    public async Task Cancel_StopsTheDownload()
    {
        // At 100 ms between chunks, the 37-chunk transfer takes about 3.7 s. That leaves time to
        // cancel after the first progress event, and the 2 s WaitAsync fails the test if
        // cancelling does not end the download.
        _server.ChunkDelayMs = 100;
        await _manager.CheckUpdate("7", "en-US");
        Task download = _manager.Download();
        while (_progress.IsEmpty)
        {
            await Task.Delay(10);
        }
        _manager.Cancel();
        await download.WaitAsync(TimeSpan.FromSeconds(2));

        Assert.Empty(_finished);
        Assert.True(_progress.Last().DownloadSize < _installer.Length);
        Assert.False(File.Exists(_file));
    }

    [Fact]
    public async Task ReDownload_AfterFailedDownload_FinishesWithTheFile()
    {
        // FailDownloads goes from 1 to 0, which still counts as a failure, so the first transfer
        // breaks off at 300 000 bytes and reports 1. The second goes from 0 to -1, so ReDownload
        // receives the whole file.
        _server.Products["7"].FailDownloads = 1;
        await _manager.CheckUpdate("7", "en-US");

        await _manager.Download();
        Assert.Equal(1, Assert.Single(_finished).ErrorCode);

        await _manager.ReDownload();
        var done = _finished.Last();
        Assert.Equal(0, done.ErrorCode);
        Assert.Equal(_installer, File.ReadAllBytes(done.FilePath));
    }
}
