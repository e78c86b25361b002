/*
 * Checks a product's update server for a newer version and downloads the installer, all through
 * one shared instance. CheckUpdate reads the config, queries the server, and fills the update info
 * and the installer address. IsCanUpdate, GetUpdateInfo and Download then use these, so a
 * successful check must come first. Download streams the installer to a temp file and reports
 * begin, progress and finish through events. Cancel stops the latest transfer, and
 * InstallAndRelaunch runs the saved file. Failures reach callers as error code 1, not as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using UpdateShared.Model;

namespace TSCommon
{
    public delegate void CheckFinishedEventHandler(object sender, CheckFinishedEventArgs args);
    public delegate void DownloadBeginEventHandler(object sender, EventArgs args);
    public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs args);
    public delegate void DownloadFinishedEventHandler(object sender, DownloadFinishedEventArgs args);

    // ErrorCode 0 is success, 1 a failed request.
    public class CheckFinishedEventArgs : EventArgs
    {
        public CheckFinishedEventArgs(int errorCode) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(long downloadSize, long totalSize) { DownloadSize = downloadSize; TotalSize = totalSize; }
        public long DownloadSize { get; }
        // 0 when the server names no length.
        public long TotalSize { get; }
    }

    // ErrorCode 0 is success (FilePath is the installer), 1 a failed transfer.
    public class DownloadFinishedEventArgs : EventArgs
    {
        public DownloadFinishedEventArgs(int errorCode, string filePath) { ErrorCode = errorCode; FilePath = filePath; }
        public int ErrorCode { get; }
        public string FilePath { get; }
    }

    /// <summary>
    /// Asks the update server named in ts_config.json ("syvalin_updater": "update_server") for a
    /// product's update info (GET update?pid=..&amp;lang=..: a JSON object with "Version", "Release Date",
    /// "What's News" and "Url", the installer's address) and downloads the installer. The version
    /// it compares with is the setting "current_version". Events come on a pool thread.
    /// </summary>
    public class AutoUpdateManager
    {
        /// <summary>
        /// The one object Instance returns; its events and fields are shared by every caller.
        /// </summary>
        private static readonly AutoUpdateManager _instance = new AutoUpdateManager();
        /// <summary>
        /// One HttpClient, reused for every check and download.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        private Dictionary<string, string> _updateInfo = new Dictionary<string, string>();
        private Version _installedVersion;
        private Uri _installerUri;
        private string _installerPath;
        /// <summary>
        /// Replaced by each Download call, so Cancel reaches only the most recent transfer.
        /// </summary>
        private CancellationTokenSource _cts;

        public static AutoUpdateManager Instance()
        {
            return _instance;
        }

        // ts_config.json beside the program.
        public string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "ts_config.json");

        public event CheckFinishedEventHandler CheckFinishedValidEvent;
        public event DownloadBeginEventHandler DownloadBeginHandler;
        public event DownloadProgressEventHandler DownloadProgressHandler;
        public event DownloadFinishedEventHandler DownloadFinishedHandler;

        public Task CheckUpdate(string pid, string language)
        {
            return Task.Run(async () =>
            {
                int errorCode = 0;
                try
                {
                    // Any failure from here on lands in the catch and gives error code 1: a
                    // missing or unreadable config, bad version text, a failed request, or a reply
                    // without "Url".
                    UpdaterSettings settings = JsonConvert.DeserializeObject<TSConfigSetting>(File.ReadAllText(ConfigPath)).UpdaterSetting;
                    _installedVersion = Version.Parse(settings.CurrentVersion);
                    // The relative "update?..." is resolved against the server address by URI
                    // rules, so a path ending in "/api/" keeps "api" and one ending in "/api"
                    // loses it. pid and language are escaped so that spaces or '&' can't break the
                    // query.
                    Uri uri = new Uri(new Uri(settings.UpdateServer), "update?pid=" + Uri.EscapeDataString(pid) + "&lang=" + Uri.EscapeDataString(language));
                    _updateInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(await _http.GetStringAsync(uri));
                    // A relative "Url" is resolved against the request address; an absolute one is
                    // used as it is.
                    _installerUri = new Uri(uri, _updateInfo["Url"]);
                }
                catch (Exception)
                {
                    // Emptying the info makes IsCanUpdate false and GetUpdateInfo empty after a
                    // failed check.
                    _updateInfo = new Dictionary<string, string>();
                    errorCode = 1;
                }
                // Raised after both outcomes, on the pool thread that ran the check.
                CheckFinishedValidEvent?.Invoke(this, new CheckFinishedEventArgs(errorCode));
            });
        }

        public bool IsCanUpdate()
        {
            // True only if the server's Version parses and is greater than the installed one. For
            // example, "2.1" beats "2.0.5" because the minor part 1 > 0, and "1.2.0" beats "1.2"
            // because a missing build part compares lower.
            return _updateInfo.TryGetValue("Version", out string version) && Version.TryParse(version, out Version newVersion)
                && _installedVersion != null && newVersion > _installedVersion;
        }

        public Dictionary<string, string> GetUpdateInfo()
        {
            // Returns a copy, so callers can't change the stored info.
            return new Dictionary<string, string>(_updateInfo);
        }

        // Fetches the installer into the temp folder. After Cancel no more events come and the
        // partial file is deleted.
        public Task Download()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            _cts = cts;
            return Task.Run(async () =>
            {
                // Raised before any work; a finish event follows unless the transfer was
                // cancelled.
                DownloadBeginHandler?.Invoke(this, EventArgs.Empty);
                string path = null;
                try
                {
                    // The file keeps the name from the installer address, in an UpdateCom folder
                    // under the temp directory. Without a successful check, _installerUri is null
                    // and this throws into the catch, giving error 1 with no file to delete.
                    path = Path.Combine(Path.GetTempPath(), "UpdateCom", Path.GetFileName(_installerUri.LocalPath));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // in chunks instead of being buffered whole.
                    using (HttpResponseMessage response = await _http.GetAsync(_installerUri, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                    {
                        response.EnsureSuccessStatusCode();
                        // total falls back to 0 without a Content-Length; done counts the bytes
                        // written so far.
                        long total = response.Content.Headers.ContentLength ?? 0, done = 0;
                        using (Stream input = await response.Content.ReadAsStreamAsync(cts.Token))
                        using (FileStream output = File.Create(path))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = await input.ReadAsync(buffer, cts.Token)) > 0)
                            {
                                // Only the bytes just read are written. One progress event then
                                // reports the running total, so each event adds at most 81920
                                // bytes.
                                await output.WriteAsync(buffer.AsMemory(0, read), cts.Token);
                                done += read;
                                DownloadProgressHandler?.Invoke(this, new DownloadProgressEventArgs(done, total));
                            }
                        }
                    }
                    // Stored only after the file has been closed complete; InstallAndRelaunch runs
                    // it.
                    _installerPath = path;
                }
                catch (Exception)
                {
                    if (path != null)
                    {
                        File.Delete(path);
                    }
                    // A cancelled transfer ends silently; other failures report error 1 with no
                    // path.
                    if (!cts.IsCancellationRequested)
                    {
                        DownloadFinishedHandler?.Invoke(this, new DownloadFinishedEventArgs(1, null));
                    }
                    return;
                }
                DownloadFinishedHandler?.Invoke(this, new DownloadFinishedEventArgs(0, path));
            });
        }

        // A retry starts the transfer again from the beginning.
        public Task ReDownload()
        {
            // Calls Download again, which makes a fresh token and writes the file anew.
            return Download();
        }

        public void Cancel()
        {
            // Has no effect before the first Download.
            _cts?.Cancel();
        }

        // Starts the downloaded installer and ends the updater.
        public void InstallAndRelaunch()
        {
            // Needs a finished Download, which sets _installerPath. UseShellExecute lets the
            // system open the file by its type, and Exit then ends this process at once.
            Process.Start(new ProcessStartInfo(_installerPath) { UseShellExecute = true });
            Environment.Exit(0);
        }
    }
}
