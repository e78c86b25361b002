/*
 * Reads calendar events from a calendar SQLite database. The constructor registers one item query,
 * restricted to CalendarItem rows with entity_type 2, and its count query. ProcessSqlReader turns
 * each returned row into a CalendarInfoWrapper, adds it to m_datas and reports it to m_callback as
 * it goes. The query adds a fixed offset to each date, so ProcessSqlReader can read the result as
 * Unix seconds.
 */
using System;
using System.Data.SQLite;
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
			// The left join keeps events that have no location. The location's title is aliased
			// 'location', and the date columns keep their names, so ProcessSqlReader can map every
			// column by name.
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
		// There is nothing of its own to free; the empty try only keeps the base call in a
		// finally.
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

	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		if (!reader.Read())
		{
			return;
		}
		do
		{
			// A cancel stops reading at the next row and marks the result as not parsed; rows
			// already added stay in m_datas.
			if (base.m_stopThread)
			{
				base.m_isParsed = false;
				break;
			}
			CalendarInfoWrapper calendarInfoWrapper = new CalendarInfoWrapper();
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					// NULL columns become empty strings and are skipped, so those properties keep
					// their defaults.
					if (text != null && text.Length != 0)
					{
						if ("summary" == name)
						{
							calendarInfoWrapper.Summary = text;
						}
						else if ("location" == name)
						{
							calendarInfoWrapper.Location = text;
						}
						else if ("description" == name)
						{
							calendarInfoWrapper.Description = text;
						}
						else if ("start_date" == name)
						{
							// A fractional value such as "1700000000.75" is parsed as a double and
							// truncated to 1700000000 seconds.
							calendarInfoWrapper.StartDate = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("end_date" == name)
						{
							calendarInfoWrapper.EndDate = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("completion_date" == name)
						{
							calendarInfoWrapper.CompletionDate = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("start_tz" == name)
						{
							calendarInfoWrapper.TimeZone = text;
						}
						else if ("all_day" == name)
						{
							// Any value other than "0" counts as all-day.
							calendarInfoWrapper.AllDay = "0" != text;
						}
						else if ("status" == name)
						{
							int status = 0;
							// A status that does not parse leaves 0.
							int.TryParse(text, out status);
							calendarInfoWrapper.Status = status;
						}
						else if ("url" == name)
						{
							calendarInfoWrapper.Url = text;
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			m_datas.Add(calendarInfoWrapper);
			if (m_callback != null)
			{
				// Progress is the number of items added so far against m_total.
				m_callback.OnReceive(m_analysisType, calendarInfoWrapper, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}
}
