using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

using TS.Foundation.Data.Restore;
using TS.Common;
using TS.Foundation.Data.Contact;

/// <summary>
/// Reads call history; extra files, when given, hold the contacts database used to pair numbers
/// with names.
/// </summary>
public class CallAnalysis : SqliteAnalysis
{
	protected ContactAnalysis m_contactAnalysis;

	public CallAnalysis()
	{
		m_analysisType = RestoreOptionType.CallInfo;

		//datetime,address,flags,duration
		m_dbAnalyse.Add("select ZDATE + 0978307200 as datetime,replace(replace(replace(replace(ZADDRESS,' ',''),'-',''),'(',''),')','') as address,ZORIGINATED as flags,ZDURATION as duration, ZLOCAL_ADDRESS from ZCALLRECORD order by datetime desc");
		// Same query without ZLOCAL_ADDRESS, for databases that lack that column.
		m_dbAnalyse.Add("select ZDATE + 0978307200 as datetime,replace(replace(replace(replace(ZADDRESS,' ',''),'-',''),'(',''),')','') as address,ZORIGINATED as flags,ZDURATION as duration from ZCALLRECORD order by datetime desc");
		// Older call table whose date is already stored as a Unix time, so no offset is added.
		m_dbAnalyse.Add("select date as datetime,replace(replace(replace(replace(address,' ',''),'-',''),'(',''),')','') as address,flags,duration from call order by datetime desc");
		m_calcCount.Add("select count(ROWID) from ZCALLRECORD");
		m_calcCount.Add("select count(ROWID) from call");
	}

	/// <summary>
	/// Cancels the contact pass as well, through a local copy so the field cannot turn null between
	/// the check and the call.
	/// </summary>
	public override void CancelAnalysis()
	{
		m_stopThread = true;
		ContactAnalysis ca = m_contactAnalysis;
		if (ca != null)
		{
			ca.CancelAnalysis();
		}
	}

	protected override void AnalysisPrepare()
	{
		//load contact info here
		if (m_extfiles != null && m_extfiles.Count > 0)
		{
			//read contact info
			m_contactAnalysis = new ContactAnalysis();
			// Runs the contact pass to completion before call records are read.
			m_contactAnalysis.SynParseData(m_extfiles, null, null);
		}
	}

	/// <summary>
	/// One item per call, reported at once with its position among the calls read so far.
	/// </summary>
	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		if (!reader.Read())
		{
			return;
		}
		do
		{
			if (m_stopThread)
			{
				m_isParsed = false;
				break;
			}
			CallInfoWrapper call = new CallInfoWrapper();
			for (int i = 0; i < reader.FieldCount; i++)
			{
				String name = reader.GetName(i);
				String text = reader.GetValue(i).ToString();
				if (text == null || text.Length == 0)
				{
					continue;
				}

				if ("datetime" == name)
				{
					// ZDATE is a real number, so the Unix seconds may carry a fraction.
					double seconds = 0;
					double.TryParse(text, out seconds);
					call.Date = DateTimeOffset.FromUnixTimeSeconds((long)seconds).UtcDateTime;
				}
				else if ("address" == name)
				{
					call.Number = text;
					if (m_contactAnalysis != null)
					{
						List<String> names = m_contactAnalysis.pairContactNames(text);
						if (names != null && names.Count != 0)
						{
							call.Name = names[0];
						}
					}
				}
				else if ("flags" == name)
				{
					// ZORIGINATED is 1 for an outgoing call; the old table's flags are 4 for an
					// incoming and 5 for an outgoing call, so the lowest bit tells both apart.
					int flags = 0;
					int.TryParse(text, out flags);
					call.IsOutgoing = (flags & 1) == 1;
				}
				else if ("duration" == name)
				{
					double duration = 0;
					double.TryParse(text, out duration);
					call.Duration = (long)duration;
				}
				else if ("ZLOCAL_ADDRESS" == name)
				{
					call.LocalAddress = text;
				}
			}
			m_datas.Add(call);
			if (m_callback != null)
			{
				m_callback.OnReceive(m_analysisType, call, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}
}
