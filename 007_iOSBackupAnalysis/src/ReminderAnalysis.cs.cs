/*
 * Reads reminders from either of two layouts. In the calendar database they are CalendarItem rows
 * with entity_type 3; in the reminder store they are ZREMCDOBJECT rows that point to their list
 * through ZLIST. The constructor registers one item query and one count query for each layout, and
 * both item queries alias their columns to shared names. ProcessSqlReader can therefore fill a
 * ReminderInfoWrapper from either layout, adding and reporting each one at once.
 */
using System;
using System.Data.SQLite;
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
			// The two left joins keep reminders that have no location or no list. Both joined
			// tables have a title column, so each one is qualified and aliased.
			m_dbAnalyse.Add("select summary, Location.title as 'location', calendar.title as list, description, start_date + 0978307200 as 'start_date', end_date + 0978307200 as 'end_date', completion_date + 0978307200 as 'completion_date', start_tz, all_day, status, url from CalendarItem left join Location on CalendarItem.location_id = Location.ROWID left join Calendar on Calendar.[ROWID] = calendar_id  where entity_type = " + 3);
			// This is a self-join: b is the list object that a points to, and b's ZNAME1 becomes
			// the list name. Rows without a ZLIST are excluded, matching the count query.
			m_dbAnalyse.Add("select a.Z_PK, b.ZNAME1 as list, a.ZLIST, a.ZTITLE1 as summary, a.ZNOTES, a.ZDISPLAYDATEDATE + 0978307200 as start_date, a.ZCOMPLETED as completion_date from ZREMCDOBJECT as a left join ZREMCDOBJECT as b on a.ZLIST = b.Z_PK where a.ZLIST is not null");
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

	/// <summary>
	/// Reads the rows of whichever query ran. completion_date is a date in the calendar database
	/// but the 0/1 ZCOMPLETED flag in the reminder stores: any non-zero value marks the reminder
	/// completed, and only a date is kept as the completion date.
	/// </summary>
	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		if (!reader.Read())
		{
			return;
		}
		do
		{
			// A cancel stops reading at the next row and marks the result as not parsed.
			if (base.m_stopThread)
			{
				base.m_isParsed = false;
				break;
			}
			ReminderInfoWrapper reminderInfoWrapper = new ReminderInfoWrapper();
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					if (text != null && text.Length != 0)
					{
						if ("summary" == name)
						{
							reminderInfoWrapper.Title = text;
						}
						else if ("list" == name)
						{
							reminderInfoWrapper.ListName = text;
						}
						else if ("description" == name || "ZNOTES" == name)
						{
							// description and ZNOTES are the notes column of the two layouts.
							reminderInfoWrapper.Notes = text;
						}
						else if ("start_date" == name)
						{
							// The value is truncated to whole Unix seconds; end_date exists only
							// in the calendar layout.
							reminderInfoWrapper.StartDate = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("end_date" == name)
						{
							reminderInfoWrapper.EndDate = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("completion_date" == name)
						{
							// E.g. "0" means not completed; "1" means completed with no date;
							// "700000000" means completed at that Unix time.
							double value = double.Parse(text);
							reminderInfoWrapper.Completed = 0 != value;
							if (1 < value)
							{
								reminderInfoWrapper.CompletionDate = DateTimeOffset.FromUnixTimeSeconds((long)value).UtcDateTime;
							}
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			m_datas.Add(reminderInfoWrapper);
			if (m_callback != null)
			{
				// Progress is the number of items added so far against m_total.
				m_callback.OnReceive(m_analysisType, reminderInfoWrapper, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}
}
