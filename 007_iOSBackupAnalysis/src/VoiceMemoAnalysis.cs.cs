/*
 * Reads voice memo recordings from either the ZCLOUDRECORDING or the ZRECORDING table and maps
 * each row to a VoiceMemoInfoWrapper with its date, duration, label and backup path. Each item is
 * added and reported as it is read. DevicePathToBackupPath turns the recorded device path into a
 * path inside the backup.
 */
using System;
using System.Data.SQLite;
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
			// The duration expression has no alias, so its column name is the expression text,
			// which ProcessSqlReader matches literally; changing the query means changing that
			// check as well.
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
			VoiceMemoInfoWrapper voiceMemoInfoWrapper = new VoiceMemoInfoWrapper();
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					if (text != null && text.Length != 0)
					{
						if ("date" == name)
						{
							voiceMemoInfoWrapper.Date = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("ZDURATION * 1000" == name)
						{
							// E.g. ZDURATION 12.3456 gives 12345.6 from the query, which is
							// truncated to 12345.
							voiceMemoInfoWrapper.Duration = (long)double.Parse(text);
						}
						else if ("ZCUSTOMLABEL" == name)
						{
							voiceMemoInfoWrapper.Label = text;
						}
						else if ("ZPATH" == name)
						{
							voiceMemoInfoWrapper.LocalPath = DevicePathToBackupPath(text);
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			m_datas.Add(voiceMemoInfoWrapper);
			if (m_callback != null)
			{
				// Progress is the number of items added so far against m_total.
				m_callback.OnReceive(m_analysisType, voiceMemoInfoWrapper, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}

	/// <summary>
	/// ZPATH is the recording's device path: a path under the media folder (e.g.
	/// /var/mobile/Media/Recordings/x.m4a) is kept in MediaDomain from "Media/" on; any other
	/// path, or a bare file name, names a file in the Recordings folder of the voice memos group.
	/// </summary>
	protected string DevicePathToBackupPath(string devicePath)
	{
		string domain = "MediaDomain";
		string relativePath;
		// IndexOf finds the first "Media/", so the kept part starts at its earliest occurrence in
		// the path.
		int num = devicePath.IndexOf("Media/");
		if (-1 != num)
		{
			relativePath = devicePath.Substring(num);
		}
		else
		{
			domain = "AppDomainGroup-group.com.apple.VoiceMemos.shared";
			relativePath = "Recordings/" + Module1.GetFileNameEx(devicePath);
		}
		return GetDeviceFileInBackup(domain, relativePath);
	}
}
