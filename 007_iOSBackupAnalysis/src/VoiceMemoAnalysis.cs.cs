using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;

public class VoiceMemoAnalysis : SqliteAnalysis
{
	public VoiceMemoAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_VoiceMemo;
			// Durations are scaled by 1000, so 2.5 becomes 2500; dates are moved to the Unix
			// epoch. Newer and older tables are read in this order.
			m_dbAnalyse.Add("select ZDATE + 0978307200 as date, ZDURATION * 1000, ZCUSTOMLABEL, ZPATH from ZCLOUDRECORDING order by date DESC");
			m_dbAnalyse.Add("select ZDATE + 0978307200 as date, ZDURATION * 1000, ZCUSTOMLABEL, ZPATH from ZRECORDING order by date DESC");
			m_calcCount.Add("select count(*) from ZCLOUDRECORDING");
			m_calcCount.Add("select count(*) from ZRECORDING");
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}
}
