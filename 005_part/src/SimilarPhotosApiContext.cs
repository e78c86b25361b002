/*
 * Keeps one process-wide context and, inside it, one analyzer, each created lazily on first
 * request. Each getter waits on its Mutex, creates the object if it is still null, and releases
 * the Mutex in a finally block, so the Mutex is freed even if construction throws.
 */
using System;
using System.Threading;
using TS.Foundation;

public class SimilarPhotosApiContext : ISimilarPhotosContext, IDisposable
{
    private static SimilarPhotosApiContext m_pContext = null;
    private static Mutex m_pContextLock = new Mutex();

    private ISimilarPhotosAnalyzer m_pSimilarPhotosAnalyzer;
    private Mutex m_pSimilarPhotosAnalyzerLock;

    protected SimilarPhotosApiContext()
    {
        m_pSimilarPhotosAnalyzer = null;
        m_pSimilarPhotosAnalyzerLock = new Mutex();
    }

    private void ReleaseManagedResources()
    {
        // Called only from Dispose(true); the analyzer itself is not disposed here.
        m_pSimilarPhotosAnalyzerLock.Close();
    }

    protected virtual void Dispose(Boolean bDisposing)
    {
        if (bDisposing)
        {
            this.ReleaseManagedResources();
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual ISimilarPhotosAnalyzer GetSimilarPhotosAnalyzer()
    {
        try
        {
            m_pSimilarPhotosAnalyzerLock.WaitOne();

            if (null == m_pSimilarPhotosAnalyzer)
            {
                // Constructed directly, so this is a different object from the one
                // SimilarPhotosAnalyzer.GetInstance returns.
                m_pSimilarPhotosAnalyzer = new SimilarPhotosAnalyzer();
            }
        }
        finally
        {
            m_pSimilarPhotosAnalyzerLock.ReleaseMutex();
        }

        return m_pSimilarPhotosAnalyzer;
    }
    public static SimilarPhotosApiContext GetInstance()
    {
        try
        {
            m_pContextLock.WaitOne();

            if (null == m_pContext)
            {
                m_pContext = new SimilarPhotosApiContext();
            }
        }
        finally
        {
            m_pContextLock.ReleaseMutex();
        }

        return m_pContext;
    }
}
