using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.CalendarData;
using TS.Foundation.Data.Restore;

public class CalendarAnalysis : SqliteAnalysis
{
	public CalendarAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_Calendar;
			// The same entity_type value 2 selects rows in both queries, so the count matches the
			// rows listed. Stored dates are moved to the Unix epoch by adding 978307200.
			m_dbAnalyse.Add("select summary,title as 'location',description,start_date + 0978307200 as 'start_date',end_date + 0978307200 as 'end_date', completion_date + 0978307200 as 'completion_date', start_tz,all_day,status,url from CalendarItem left join Location on CalendarItem.location_id = Location.ROWID where entity_type = " + 2);
			m_calcCount.Add(string.Format("select count(ROWID) from CalendarItem where entity_type = '{0}'", 2));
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

	[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bCompletely)
	{
		// Passes disposal to the base; this class holds nothing of its own.
		if (bCompletely)
		{
			try
			{
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
