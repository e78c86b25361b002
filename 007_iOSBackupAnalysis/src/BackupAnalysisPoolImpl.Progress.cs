using System.Linq;

public partial class BackupAnalysisPoolImpl
{
    /// <summary>
    /// Overall progress from 0 to 1: the mean of the per-category progress.
    /// </summary>
    virtual public double GetAllProgress()
    {
        lock (m_allProgress)
        {
            return 0 == m_allProgress.Count ? 0 : m_allProgress.Values.Average();
        }
    }
}
