using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;

public class ReminderAnalysis : SqliteAnalysis
{
	public ReminderAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_Reminder;
			// The first query reads reminders kept in the calendar database (entity_type 3); the
			// second reads the separate ZREMCDOBJECT schema, where a row's list name comes from
			// the row its ZLIST points to.
			m_dbAnalyse.Add("select summary, Location.title as 'location', calendar.title as list, description, start_date + 0978307200 as 'start_date', end_date + 0978307200 as 'end_date', completion_date + 0978307200 as 'completion_date', start_tz, all_day, status, url from CalendarItem left join Location on CalendarItem.location_id = Location.ROWID left join Calendar on Calendar.[ROWID] = calendar_id  where entity_type = " + 3);
			m_dbAnalyse.Add("select a.Z_PK, b.ZNAME1 as list, a.ZLIST, a.ZTITLE1 as summary, a.ZNOTES, a.ZDISPLAYDATEDATE + 0978307200 as start_date, a.ZCOMPLETED as completion_date from ZREMCDOBJECT as a left join ZREMCDOBJECT as b on a.ZLIST = b.Z_PK where a.ZLIST is not null");
			// Count queries follow the same order as the two queries above.
			m_calcCount.Add(string.Format("select count(ROWID) from CalendarItem where entity_type = '{0}'", 3));
			m_calcCount.Add("select count(ZLIST) from ZREMCDOBJECT where ZLIST is not null");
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
