/*
 * Wraps a native similar-photo engine: Init configures it with fixed parameters, records the
 * caller's limits and clears the interrupt flag, while Stop raises that flag and halts the native
 * side. One instance is created lazily by GetInstance, and the flag is read and written under the
 * same static lock that guards that creation.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using TS.Foundation;

class SimilarPhotosAnalyzer : ISimilarPhotosAnalyzer, IDisposable
{
    private int m_nMaxCount;
    private double m_dIntervalTime;

    /// <summary>
    /// Static, so it serializes interrupt-flag access across all instances as well as singleton
    /// creation.
    /// </summary>
    private static object m_pObjectLock = new object();
    private static ISimilarPhotosAnalyzer m_Instance = null;

    private bool m_bInterrupt;
    public SimilarPhotosAnalyzeCallBack SimilarPhotosAnalyzeCallback = null;

    public SimilarPhotosAnalyzer()
    {
    }

    private void InterruptTask()
    {
    }

    public virtual int Init(int retMaxCount, double intervalTime)
    {
        int nRet = NativeMethods.InitSimilarPhorto(0.7, 0.667);
        // OR-ing the two return codes leaves nRet zero only when both calls return zero; 0 | 4
        // gives 4.
        nRet |= NativeMethods.InitSimilarThreshold(100d, 100d);

        this.m_nMaxCount = retMaxCount;
        this.m_dIntervalTime = intervalTime;
        // Resets any interrupt left by an earlier Stop.
        this.SetInterrupt(false);

        return nRet;
    }
    public virtual void Stop()
    {
        this.SetInterrupt(true);
        NativeMethods.StopSimilarPhorto();
    }
    public static ISimilarPhotosAnalyzer GetInstance()
    {
        // Under the lock, so two first callers cannot each create an analyzer.
        Monitor.Enter(m_pObjectLock);
        if (null == m_Instance)
        {
            m_Instance = new SimilarPhotosAnalyzer();
        }
        Monitor.Exit(m_pObjectLock);

        return m_Instance;
    }

    private void SetInterrupt(bool bInterrupt)
    {
        Monitor.Enter(m_pObjectLock);

        this.m_bInterrupt = bInterrupt;

        Monitor.Exit(m_pObjectLock);
    }
    private bool GetInterrupt()
    {
        Monitor.Enter(m_pObjectLock);

        bool bInterrupt = this.m_bInterrupt;

        Monitor.Exit(m_pObjectLock);

        return bInterrupt;
    }

    protected virtual void Dispose(bool bDisposing)
    {
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
