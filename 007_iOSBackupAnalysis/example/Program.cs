/*
 * A command-line example that parses a backup folder. Main turns the type arguments into
 * RestoreOptionType values, prints the backup's info, starts the pool with itself as callback, and
 * waits. OnReceive prints each item as JSON. OnAllAnalysisDone releases the wait so that Main
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using iOSBackupAnalysis;
using Newtonsoft.Json;
using TS.Foundation;
using TS.Foundation.Data.Restore;

/// <summary>
/// Prints a backup folder's info, then every item of the requested categories as the pool reports them.
/// Usage: BackupAnalysisExample BACKUP_FOLDER TYPE [TYPE...]   (TYPE: a RestoreOptionType name)
/// </summary>
public class Program : IBackupAnalysisPoolCallback
{
    /// <summary>
    /// Maps each type to the text typed for it; it is filled before parsing starts and only read
    /// afterwards.
    /// </summary>
    private readonly Dictionary<RestoreOptionType, string> m_names = new Dictionary<RestoreOptionType, string>();
    private readonly ManualResetEventSlim m_done = new ManualResetEventSlim();
    /// <summary>
    /// Ignore skips references that loop back, such as media items and playlists that list each
    /// other.
    /// </summary>
    private readonly JsonSerializerSettings m_settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: BackupAnalysisExample BACKUP_FOLDER TYPE [TYPE...]");
            // Exit code 2 marks bad arguments, both here and for an unknown type.
            return 2;
        }

        var program = new Program();
        var types = new RestoreOptionType[args.Length - 1];
        for (int i = 1; i < args.Length; i++)
        {
            // The match is case-sensitive, and a number is also accepted.
            if (!Enum.TryParse(args[i], out types[i - 1]))
            {
                Console.Error.WriteLine("unknown type: " + args[i]);
                return 2;
            }
            program.m_names[types[i - 1]] = args[i];
        }

        var info = new BackupInfoAnalysis();
        info.Parse(args[0]);
        Console.WriteLine("Display name: " + info.GetDisplay());
        Console.WriteLine("Product type: " + info.GetProductType());
        Console.WriteLine("Product version: " + info.GetProductVersion());
        Console.WriteLine("Serial: " + info.GetSerial());
        Console.WriteLine("Date: " + info.GetDate().ToString("u"));
        Console.WriteLine("Encrypted: " + info.IsEncrypted());

        new BackupAnalysisPoolImpl().AsynParseData(args[0], types, program);
        // Blocks until OnAllAnalysisDone sets the event.
        program.m_done.Wait();
        return 0;
    }

    public void OnBegin(RestoreOptionType type)
    {
    }

    public void OnEnd(RestoreOptionType type)
    {
    }

    public void OnReceive(RestoreOptionType type, object data, uint process, uint total, double allProcess)
    {
        // The line is built outside the lock so serializing doesn't hold up other callbacks; the
        // lock only keeps each printed line whole.
        var line = string.Format("{0} {1}/{2} {3}", m_names[type], process, total, JsonConvert.SerializeObject(data, m_settings));
        lock (m_names)
        {
            Console.WriteLine(line);
        }
    }

    public void OnAllAnalysisDone()
    {
        Console.WriteLine("done");
        m_done.Set();
    }
}
