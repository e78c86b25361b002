/*
 * Reads voicemails from a voicemail SQLite database and attaches each one's audio path and, when
 * contact files are given, a caller name. AnalysisPrepare parses the contact files in m_extfiles
 * with a ContactAnalysis kept in m_contactAnalysis. ProcessSqlReader collects rows into m_datas
 * without reporting them, and AnalysisDone reports the whole list at the end with the final count.
 * CancelAnalysis stops both this analysis and the contact parse.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.ExceptionServices;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;
using TS.Foundation.Data.VoiceMail;

public class VoiceMailAnalysis : SqliteAnalysis
{
	/// <summary>
	/// Null when no contact files were given; senders then get no name.
	/// </summary>
	protected ContactAnalysis m_contactAnalysis;

	public VoiceMailAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_VoiceMail;
			m_dbAnalyse.Add("select ROWID, date as datetime, duration, sender from voicemail order by date");
			m_calcCount.Add("select count(ROWID) from voicemail");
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

	public override void CancelAnalysis()
	{
		// The flag is set first, so the row loop stops even while the contact parse is being
		// cancelled.
		m_stopThread = true;
		ContactAnalysis contactAnalysis = m_contactAnalysis;
		if (contactAnalysis != null)
		{
			contactAnalysis.CancelAnalysis();
		}
	}

	protected override void AnalysisPrepare()
	{
		m_links.Clear();
		List<string> extfiles = m_extfiles;
		if (extfiles != null && extfiles.Count > 0)
		{
			ContactAnalysis contactAnalysis = new ContactAnalysis();
			m_contactAnalysis = contactAnalysis;
			// Contacts are parsed here, before any voicemail row is read, so sender lookups can
			// use them.
			contactAnalysis.SynParseData(m_extfiles, null, null);
		}
	}

	protected override void AnalysisDone()
	{
		if (m_callback != null)
		{
			for (int i = 0; i < m_datas.Count; i++)
			{
				int num = i + 1;
				// Each item is reported with its 1-based position out of the final count.
				m_callback.OnReceive(m_analysisType, m_datas[i], (uint)num, (uint)m_datas.Count);
			}
		}
	}

	/// <summary>
	/// One item per voicemail; its audio is Library/Voicemail/ROWID.amr in HomeDomain.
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
			VoiceMailInfoWrapper voiceMail = new VoiceMailInfoWrapper();
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string name = reader.GetName(i);
				string text = reader.GetValue(i).ToString();
				if (text == null || text.Length == 0)
				{
					continue;
				}

				if ("ROWID" == name)
				{
					// ROWID 42 gives Library/Voicemail/42.amr in HomeDomain; Path is set only if
					// that file exists.
					string path = GetDeviceFileInBackup("HomeDomain", "Library/Voicemail/" + text + ".amr");
					if (File.Exists(path))
					{
						voiceMail.Path = path;
					}
				}
				else if ("datetime" == name)
				{
					long seconds = 0;
					// date is used as Unix seconds with no offset; a value that does not parse as
					// a whole number leaves 0.
					long.TryParse(text, out seconds);
					voiceMail.Date = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
				}
				else if ("duration" == name)
				{
					long duration = 0;
					long.TryParse(text, out duration);
					voiceMail.Duration = duration;
				}
				else if ("sender" == name)
				{
					voiceMail.Sender = text;
					if (m_contactAnalysis != null)
					{
						// The first name returned by the contact lookup is used.
						List<string> names = m_contactAnalysis.pairContactNames(text);
						if (names != null && names.Count != 0)
						{
							voiceMail.Name = names[0];
						}
					}
				}
			}
			m_datas.Add(voiceMail);
		}
		while (reader.Read());
	}
}
