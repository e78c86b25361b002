/*
 * Runs several backup category parsers in parallel and merges their events into one stream for a
 * single caller. AsynParseData first registers every requested category in a shared progress
 * table. It then builds a parser for each category through AnalysisFactory and queues it on the
 * thread pool. Each worker reports back to this object, which forwards begin, data and end events
 * to the caller. The progress table doubles as the lock guarding the done counter, and the
 * all-done event fires once the counter equals the table's size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TS.Foundation.Data.Restore;
using TS.Foundation;
using System.ComponentModel.Composition;
using System.Threading;

/// <summary>
/// Carries one category's inputs to the static thread-pool callback, which cannot reach instance
/// fields.
/// </summary>
class AnalysisTaskInfo
{
    public List<string> m_fnList;
    public List<string> m_extFnList;
    public IBackupAnalysisCallback m_callback;
    public DataAnalysisBase m_analysisObj;
    public RestoreOptionType m_type;

    public AnalysisTaskInfo()
    {
    }
}

[Export(typeof(IBackupAnalysisPool))]
public partial class BackupAnalysisPoolImpl : IBackupAnalysisPool, IBackupAnalysisCallback
{
    protected string m_backupPath;
    protected IBackupAnalysisPoolCallback m_callback;
    protected BackupAnalysisUtilImpl m_backupAnalysisUtil;
    protected readonly Dictionary<RestoreOptionType, IBackupData> m_backupDataDic = new Dictionary<RestoreOptionType, IBackupData>();
    protected readonly Dictionary<RestoreOptionType, double> m_allProgress = new Dictionary<RestoreOptionType, double>();
    protected int m_analysisDoneCount;
    protected bool m_stopFlag=false;
    virtual public void AsynParseData(string backupPath, RestoreOptionType[] itemTypes, IBackupAnalysisPoolCallback callback)
    {
        m_stopFlag = false;
        m_backupPath = backupPath;
        m_callback = callback;
        m_backupAnalysisUtil = new BackupAnalysisUtilImpl(backupPath);
        m_analysisDoneCount = 0;

        m_backupDataDic.Clear();
        m_allProgress.Clear();

        // Every type is registered before any work is queued. A duplicate therefore throws with
        // nothing started, and the table's Count is already the full total that OnEnd compares
        // against.
        for (int n = 0; n < itemTypes.GetLength(0); ++n)
        {
            if (m_allProgress.ContainsKey(itemTypes[n]))
            {
                throw new Exception("itemTypes 类型重复了，请检查传入参数的正确性!");
            }
            m_allProgress.Add(itemTypes[n], 0);
        }

        // This limit applies to the whole process's thread pool, not just these tasks. The call
        // returns false without changing anything when 5 is below the processor count.
        ThreadPool.SetMaxThreads(5, 5);

        for (int i = 0; i < itemTypes.GetLength(0); ++i)
        {
            if (m_stopFlag)
            {
                Monitor.Enter(m_allProgress);
                // Types not yet queued are counted as done under the same lock that OnEnd uses.
                int leftCount = (int)itemTypes.GetLongLength(0) - i;
                m_analysisDoneCount += leftCount;
                Monitor.Exit(m_allProgress);
                break;
            }
            RestoreOptionType itemType = itemTypes[i];
            AnalysisTaskInfo info = new AnalysisTaskInfo();
            info.m_fnList = m_backupAnalysisUtil.GetAnalysisFileName(itemType);
            info.m_extFnList = m_backupAnalysisUtil.GetExpandAnalysisFileName(itemType);
            // The pool itself is the worker's callback, so every event passes through OnBegin,
            // OnReceive and OnEnd below before reaching the caller.
            info.m_callback = this;
            info.m_type = itemType;
            // A parser that is not a DataAnalysisBase, or a null one, is still stored, and
            // ThreadProc only ends its category.
            DataAnalysisBase obj = AnalysisFactory.CreateAnalsysiObj(itemType, m_backupAnalysisUtil.IsCustomized(itemType) ? false : true) as DataAnalysisBase;
            info.m_analysisObj = obj;
            m_backupDataDic.Add(itemType, obj);
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), (object)info);
        }

    }

    /// <summary>
    /// Returns null for a type that was not requested, and also for one whose parser the factory
    /// did not build.
    /// </summary>
    virtual public IBackupData GetBackupDataMgr(TS.Foundation.Data.Restore.RestoreOptionType type)
    {
        if (m_backupDataDic.ContainsKey(type))
        {
            return m_backupDataDic[type];
        }
        return null;
    }

    protected static void ThreadProc(object obj)
    {

        AnalysisTaskInfo info = (AnalysisTaskInfo)obj;
        if (null == info)
        {
            return;
        }
        DataAnalysisBase analysisObj = info.m_analysisObj;
        // Ending a category that has no parser at once keeps the done counter able to reach the
        // total.
        if (null == analysisObj)
        {
            info.m_callback.OnEnd(info.m_type);
            return;
        }
        analysisObj.SynParseData(info.m_fnList, info.m_callback, info.m_extFnList);

    }

    virtual public void OnBegin(RestoreOptionType type)
    {
        if (null != m_callback)
        {
            m_callback.OnBegin(type);
        }
    }

    /// <summary>
    /// Progress 1 marks the category complete; the caller's callbacks run only after the lock is
    /// released.
    /// </summary>
    virtual public void OnEnd(TS.Foundation.Data.Restore.RestoreOptionType type)
    {
        Monitor.Enter(m_allProgress);
        m_allProgress[type] = 1; 
        m_analysisDoneCount += 1;
        // Compared inside the lock, so exactly one ending category sees the final count.
        bool allDone = m_analysisDoneCount == m_allProgress.Count;
        Monitor.Exit(m_allProgress);

        if (null != m_callback)
        {
            m_callback.OnEnd(type);
        }

        if (allDone)
        {
            // 所有分析结束
            if (null != m_callback)
            {
                m_callback.OnAllAnalysisDone();
            }
        }
    }

    virtual public void OnReceive(TS.Foundation.Data.Restore.RestoreOptionType type, object data, uint process, uint total)
    {
        if (null != m_callback)
        {
            // A zero total leaves the stored fraction as it was. Otherwise, for example, process
            // 30 of total 120 stores 0.25 for that type. Progress is only recorded while a caller
            // callback is set.
            if (0 != total)
            {
                Monitor.Enter(m_allProgress);
                m_allProgress[type] = (double)process/total;
                Monitor.Exit(m_allProgress);
            }
     
            double allProcess = GetAllProgress();

            m_callback.OnReceive(type, data, process, total, allProcess);  
        }
    }

    /// <summary>
    /// Keeps every item: it returns true for any type and data.
    /// </summary>
    virtual public bool deletedDataFilter(TS.Foundation.Data.Restore.RestoreOptionType type, object data, List<object> alldatas)
    {
        return true;
    }

    public virtual void OnError(TS.Foundation.Data.Restore.RestoreOptionType type, string msg)
    {
        
    }
}
