/*
 * Lists note attachments from a notes SQLite store and finds their files in the backup.
 * AnalysisPrepare opens each existing file in m_files to find the account identifier.
 * ProcessSqlReader then turns each row of the registered query into a NoteAttachmentInfoWrapper
 * and builds its backup path from that identifier, the row's ZIDENTIFIER and its ZFILENAME. Each
 * item is added to m_datas and reported to m_callback, so the account identifier must be known
 * before rows are read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Note;
using TS.Foundation.Data.Restore;

public class NotesAttachmentAnalysis : SqliteAnalysis
{
	/// <summary>
	/// Folder name under Accounts/. It is null until found, and a null concatenates as an empty
	/// path segment; when several rows or files are read, the last non-empty identifier wins.
	/// </summary>
	protected string m_accountName;

	public NotesAttachmentAnalysis()
		: base()
	{
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_Attachment;
			// Selects rows that have a height, a file name not ending in "drawing", or a size
			// height. The count query uses the same condition, so m_total counts the same rows.
			m_dbAnalyse.Add("select ZATTACHMENT, ZIDENTIFIER, ZMODIFIEDDATE + 0978307200 as datetime, ZFILENAME from ZICCLOUDSYNCINGOBJECT where ZHEIGHT is not null or (ZFILENAME is not null and ZFILENAME not like '%drawing') or ZSIZEHEIGHT is not null order by Z_PK, datetime");
			m_calcCount.Add("select count(ZIDENTIFIER) from ZICCLOUDSYNCINGOBJECT where ZHEIGHT is not null or (ZFILENAME is not null and ZFILENAME not like '%drawing') or ZSIZEHEIGHT is not null");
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

	protected override void AnalysisPrepare()
	{
		List<string> files = m_files;
		if (files == null || files.Count == 0)
		{
			return;
		}
		for (int i = 0; i < m_files.Count; i++)
		{
			string text = m_files[i];
			if (!File.Exists(text))
			{
				continue;
			}
			SQLiteConnection sQLiteConnection = new SQLiteConnection();
			SQLiteConnectionStringBuilder sQLiteConnectionStringBuilder = new SQLiteConnectionStringBuilder();
			sQLiteConnectionStringBuilder.DataSource = text;
			sQLiteConnection.ConnectionString = sQLiteConnectionStringBuilder.ToString();
			sQLiteConnection.Open();
			SQLiteCommand sQLiteCommand = sQLiteConnection.CreateCommand();
			sQLiteCommand.CommandText = "select ZICCLOUDSYNCINGOBJECT.ZIDENTIFIER from Z_PRIMARYKEY left join ZICCLOUDSYNCINGOBJECT on ZICCLOUDSYNCINGOBJECT.Z_ENT = Z_PRIMARYKEY.Z_ENT where Z_PRIMARYKEY.Z_NAME = 'ICAccount'";
			try
			{
				// Running the query once first means a store without these tables throws here; the
				// file is then closed and skipped.
				sQLiteCommand.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				sQLiteConnection.Close();
				continue;
			}
			SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
			if (sQLiteDataReader.Read())
			{
				do
				{
					int num = 0;
					// In a do-while, continue jumps to the Read condition, so a row with no
					// columns is skipped.
					if (0 >= sQLiteDataReader.FieldCount)
					{
						continue;
					}
					do
					{
						string name = sQLiteDataReader.GetName(num);
						string text2 = sQLiteDataReader.GetValue(num).ToString();
						if (name != null && name.Length != 0 && text2 != null && text2.Length != 0 && "ZIDENTIFIER" == name)
						{
							m_accountName = text2;
						}
						num++;
					}
					while (num < sQLiteDataReader.FieldCount);
				}
				while (sQLiteDataReader.Read());
			}
			sQLiteDataReader.Close();
			sQLiteConnection.Close();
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
	/// One item per row; an attachment's file is looked for under
	/// Accounts/&lt;account&gt;/Media/&lt;identifier&gt;/&lt;file name&gt; in the notes group and
	/// LocalPath is set only when it is in the backup.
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
			NoteAttachmentInfoWrapper noteAttachmentInfoWrapper = new NoteAttachmentInfoWrapper();
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					if (text != null && text.Length != 0)
					{
						if ("ZIDENTIFIER" == name)
						{
							noteAttachmentInfoWrapper.Identifier = text;
						}
						else if ("datetime" == name)
						{
							// The value is truncated to whole Unix seconds before conversion.
							noteAttachmentInfoWrapper.Date = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("ZFILENAME" == name)
						{
							noteAttachmentInfoWrapper.FileName = text;
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			noteAttachmentInfoWrapper.Type = Module1.ParseAttachmentType(noteAttachmentInfoWrapper.FileName);
			// Without a file name no path is built. LocalPath also stays unset when the built path
			// is not in the backup.
			if (!string.IsNullOrEmpty(noteAttachmentInfoWrapper.FileName))
			{
				// E.g. account "ACC", identifier "ID1" and file "a.jpg" give
				// Accounts/ACC/Media/ID1/a.jpg in the notes group.
				string fullFileNameInBackup = GetDeviceFileInBackup("AppDomainGroup-group.com.apple.notes", "Accounts/" + m_accountName + "/Media/" + noteAttachmentInfoWrapper.Identifier + "/" + noteAttachmentInfoWrapper.FileName);
				if (File.Exists(fullFileNameInBackup))
				{
					noteAttachmentInfoWrapper.LocalPath = fullFileNameInBackup;
				}
			}
			m_datas.Add(noteAttachmentInfoWrapper);
			if (m_callback != null)
			{
				// Progress is the number of items added so far against m_total.
				m_callback.OnReceive(m_analysisType, noteAttachmentInfoWrapper, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}
}
