using System;
using System.Collections.Generic;
using TS.Foundation.Data.Restore;

namespace TS.Foundation
{
    /// <summary>
    /// One category's parser: started with the database files of the backup, it reports its items through
    /// an IBackupAnalysisCallback and keeps them for GetItem.
    /// </summary>
    public interface IBackupData
    {
        RestoreOptionType AnalysisType();
        void AsynParseData(List<string> lf, IBackupAnalysisCallback callback, List<string> extfiles);
        void SynParseData(List<string> lf, IBackupAnalysisCallback callback, List<string> extfiles);
        bool IsParsed();
        void Reset();
        uint GetItemCount();
        object GetItem(uint index);
        bool IsAnalysing();
        void CancelAnalysis();
    }

    /// <summary>
    /// What one parser reports: its start, each item with its running count and total, and its end.
    /// </summary>
    public interface IBackupAnalysisCallback
    {
        void OnBegin(RestoreOptionType type);
        void OnEnd(RestoreOptionType type);
        void OnReceive(RestoreOptionType type, object data, uint process, uint total);
    }

    /// <summary>
    /// Parses several categories of one backup folder at once.
    /// </summary>
    public interface IBackupAnalysisPool
    {
        void AsynParseData(string backupPath, RestoreOptionType[] itemTypes, IBackupAnalysisPoolCallback callback);
        IBackupData GetBackupDataMgr(RestoreOptionType type);
    }

    /// <summary>
    /// What the pool reports: per category as IBackupAnalysisCallback, with the overall progress (0 to 1),
    /// and once when every category has ended.
    /// </summary>
    public interface IBackupAnalysisPoolCallback
    {
        void OnBegin(RestoreOptionType type);
        void OnEnd(RestoreOptionType type);
        void OnReceive(RestoreOptionType type, object data, uint process, uint total, double allProcess);
        void OnAllAnalysisDone();
    }

    /// <summary>
    /// The device and backup facts read from a backup folder's Manifest.plist and Info.plist.
    /// </summary>
    public interface IBackupInfoAnalysis
    {
        void Reset();
        bool Parse(string localPath);
        string GetPath();
        string GetVersion();
        string GetName();
        string GetDisplay();
        string GetPhone();
        string GetProductType();
        string GetProductVersion();
        string GetSerial();
        DateTime GetDate();
        string GetUuid();
        bool UpdateBackupSize();
        ulong GetSize();
        bool IsEncrypted();
        bool IsCustomized();
        uint GetOptions();
    }
}
