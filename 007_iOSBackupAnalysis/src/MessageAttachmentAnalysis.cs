/*
 * Lists every attachment row of a message database as a MessageAttachmentInfoWrapper with its
 * date, file name, type and location in the backup, newest first as the query orders them.
 */
using System;
using System.Linq;
using System.Data.SQLite;

using TS.Common;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;

public class MessageAttachmentAnalysis : SqliteAnalysis
{
	public MessageAttachmentAnalysis()
	{
		m_analysisType = RestoreOptionType.Attachment;

		m_dbAnalyse.Add("select created_date + 0978307200 as date, filename from attachment order by date desc");
		m_calcCount.Add("select count(*) from attachment");
	}

	/// <summary>
	/// One item per attachment row, reported at once as SafariAnalysis reports its bookmarks. The
	/// stored name "~/Library/SMS/..." is mapped into MediaDomain as MessageWrapper maps it.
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
			MessageAttachmentInfoWrapper attachment = new MessageAttachmentInfoWrapper();
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string name = reader.GetName(i);
				string text = reader.GetValue(i).ToString();
				if (text == null || text.Length == 0)
				{
					continue;
				}

				if ("date" == name)
				{
					long seconds = 0;
					long.TryParse(text, out seconds);
					attachment.Date = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
				}
				else if ("filename" == name)
				{
					// Drops the leading "~/" so the device path is relative and can be placed in
					// MediaDomain; the same relative path gives the file name, and the name gives
					// the type.
					string devicePath = text.Substring(2);
					attachment.FileName = Module1.GetFileNameEx(devicePath);
					attachment.Type = Module1.ParseAttachmentType(attachment.FileName);
					attachment.Path = GetDeviceFileInBackup("MediaDomain", devicePath);
				}
			}
			m_datas.Add(attachment);
			if (m_callback != null)
			{
				// The count passed is the position among attachments read so far, against m_total.
				m_callback.OnReceive(m_analysisType, attachment, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}
}
