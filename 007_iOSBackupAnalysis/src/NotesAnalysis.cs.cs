/*
 * Reads notes from the notes SQLite stores and decodes each note's text and attachments.
 * AnalysisPrepare first opens every file in m_files and fills three lookup tables and the account
 * identifier. ProcessSqlReader then maps each row of the registered queries to a NoteInfoWrapper
 * and calls DecodeNoteData for the compressed body. DecodeNoteData calls GetNoteAttachment for
 * each attachment it finds, and GetNoteAttachment resolves it through those tables to a file name
 * and a backup path built by GetNotesFileName. The tables and m_accountName must therefore be
 * filled before any row is processed, and each note is added to m_datas and reported to m_callback
 * as soon as it is built.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Note;
using TS.Foundation.Data.Restore;

public class NotesAnalysis : SqliteAnalysis
{
	/// <summary>
	/// Media record of an attachment: SubGuid is the identifier of the joined media object and
	/// AttachmentName is its file name, empty when the row had none.
	/// </summary>
	protected class AttachmentInfo
	{
		public string SubGuid { get; set; }

		public string AttachmentName { get; set; }
	}

	/// <summary>
	/// Preview lookup for objects that have a ZHEIGHT: the part of the object's ZIDENTIFIER before
	/// "-1-" maps to the whole identifier.
	/// </summary>
	protected readonly Dictionary<string, string> m_atcDictionary;

	/// <summary>
	/// Maps ZIDENTIFIER to ZSUMMARY for objects that have a summary; it serves attachments that
	/// have neither a media file nor a preview.
	/// </summary>
	protected readonly Dictionary<string, string> m_tableDictionary;

	/// <summary>
	/// Maps an attachment's ZIDENTIFIER to its media record.
	/// </summary>
	protected readonly Dictionary<string, AttachmentInfo> m_attachmentDictionary;

	/// <summary>
	/// Identifier of the notes account, which is the folder name under Accounts/ in the notes
	/// group; it stays empty until AnalysisPrepare finds one.
	/// </summary>
	protected string m_accountName;

	public NotesAnalysis()
		: base()
	{
		m_atcDictionary = new Dictionary<string, string>();
		m_tableDictionary = new Dictionary<string, string>();
		m_attachmentDictionary = new Dictionary<string, AttachmentInfo>();
		m_accountName = string.Empty;
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_NotesDetail;
			// These queries cover different store layouts. The ZICNOTEDATA queries differ in
			// whether they read ZISPASSWORDPROTECTED, whether they keep untitled rows and which
			// creation-date column they use; the ZNOTE/ZNOTEBODY query reads plain ZCONTENT. The
			// column aliases must match the names ProcessSqlReader checks.
			m_dbAnalyse.Add("select ZICCLOUDSYNCINGOBJECT.Z_PK as id, length(ZICNOTEDATA.[ZDATA]) as len, ZMODIFICATIONDATE1 + 0978307200 as datetime, ZCREATIONDATE1 + 0978307200 as creattime, ZTITLE1 as ZTITLE, ZISPASSWORDPROTECTED, ZICNOTEDATA.[ZDATA] as 'data', ZMARKEDFORDELETION as flag from ZICNOTEDATA LEFT JOIN ZICCLOUDSYNCINGOBJECT where ZICNOTEDATA.[ZNOTE] = ZICCLOUDSYNCINGOBJECT.[Z_PK] and ZTITLE1 is not null order by datetime desc");
			m_dbAnalyse.Add("select ZICCLOUDSYNCINGOBJECT.Z_PK as id, length(ZICNOTEDATA.[ZDATA]) as len, ZMODIFICATIONDATE1 + 0978307200 as datetime, ZCREATIONDATE1 + 0978307200 as creattime, ZTITLE1 as ZTITLE, ZICNOTEDATA.[ZDATA] as 'data', ZMARKEDFORDELETION as flag from ZICNOTEDATA LEFT JOIN ZICCLOUDSYNCINGOBJECT where ZICNOTEDATA.[ZNOTE] = ZICCLOUDSYNCINGOBJECT.[Z_PK] order by datetime desc");
			m_dbAnalyse.Add("select ZBODY, ZCREATIONDATE + 0978307200 as datetime, ZCREATIONDATE + 0978307200 as creattime,ZTITLE,ZCONTENT from ZNOTE,ZNOTEBODY where ZNOTE.Z_PK = ZNOTEBODY.ZOWNER order by datetime desc");
			m_dbAnalyse.Add("select ZICCLOUDSYNCINGOBJECT.Z_PK as id, length(ZICNOTEDATA.[ZDATA]) as len, ZMODIFICATIONDATE1 + 0978307200 as datetime, ZCREATIONDATE + 0978307200 as creattime, ZTITLE1 as ZTITLE, ZISPASSWORDPROTECTED, ZICNOTEDATA.[ZDATA] as 'data', ZMARKEDFORDELETION as flag from ZICNOTEDATA LEFT JOIN ZICCLOUDSYNCINGOBJECT where ZICNOTEDATA.[ZNOTE] = ZICCLOUDSYNCINGOBJECT.[Z_PK] and ZTITLE1 is not null order by datetime desc");
			m_dbAnalyse.Add("select ZICCLOUDSYNCINGOBJECT.Z_PK as id, length(ZICNOTEDATA.[ZDATA]) as len, ZMODIFICATIONDATE1 + 0978307200 as datetime, ZCREATIONDATE + 0978307200 as creattime, ZTITLE1 as ZTITLE, ZICNOTEDATA.[ZDATA] as 'data', ZMARKEDFORDELETION as flag from ZICNOTEDATA LEFT JOIN ZICCLOUDSYNCINGOBJECT where ZICNOTEDATA.[ZNOTE] = ZICCLOUDSYNCINGOBJECT.[Z_PK] order by datetime desc");
			// There is one count query for the ZICNOTEDATA layout and one for the ZNOTE/ZNOTEBODY
			// layout.
			m_calcCount.Add("select count(Z_PK) from ZICNOTEDATA where ZDATA is not null");
			m_calcCount.Add("select count(ZBODY) from ZNOTE, ZNOTEBODY where ZNOTE.Z_PK = ZNOTEBODY.ZOWNER");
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

	/// <summary>
	/// Every existing file is read. The tables are only ever added to, so the first file and row to
	/// give a key win and later duplicates are ignored.
	/// </summary>
	protected override void AnalysisPrepare()
	{
		List<string> files = base.m_files;
		if (files == null || files.Count == 0)
		{
			return;
		}
		for (int i = 0; i < base.m_files.Count; i++)
		{
			string text = base.m_files[i];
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
			sQLiteCommand.CommandText = "select ZHEIGHT, ZIDENTIFIER from ZICCLOUDSYNCINGOBJECT where ZHEIGHT is not null order by ZHEIGHT";
			try
			{
				// Running the query once first means a store that lacks these tables or columns
				// throws here. The connection is then closed and the next file is tried, so that
				// file adds nothing to the later tables or to the account identifier.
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
					string text2 = null;
					string text3 = null;
					int num = 0;
					if (0 < sQLiteDataReader.FieldCount)
					{
						do
						{
							string name = sQLiteDataReader.GetName(num);
							string text4 = sQLiteDataReader.GetValue(num).ToString();
							if (name != null && name.Length != 0 && text4 != null && text4.Length != 0 && "ZIDENTIFIER" == name)
							{
								text3 = text4;
								// E.g. "ABCD-1-0" gives key "ABCD" and value "ABCD-1-0"; an
								// identifier without "-1-" is not stored.
								int num2 = text4.IndexOf("-1-");
								if (-1 != num2)
								{
									text2 = text4.Substring(0, num2);
								}
							}
							num++;
						}
						while (num < sQLiteDataReader.FieldCount);
					}
					if (!string.IsNullOrEmpty(text2) && !m_atcDictionary.ContainsKey(text2))
					{
						m_atcDictionary.Add(text2, text3);
					}
				}
				while (sQLiteDataReader.Read());
			}
			sQLiteDataReader.Close();
			sQLiteCommand = sQLiteConnection.CreateCommand();
			// This is a self-join: a is the attachment object and b is its media object through
			// a.ZMEDIA, so b's identifier and file name give the Media subfolder and the file
			// name. Rows that have a type but no media keep an empty SubGuid and an empty name.
			sQLiteCommand.CommandText = "select a.ZIDENTIFIER as NoteAttachmentID, b.ZIDENTIFIER as NoteAttachmentSubID, b.ZFILENAME as NoteAttachmentFileName, a.ZSUMMARY as NoteAttachmentTable, a.ZTYPEUTI as NoteAttachmentType from ZICCLOUDSYNCINGOBJECT as a left join ZICCLOUDSYNCINGOBJECT as b on b.Z_PK = a.ZMEDIA where a.ZMEDIA is not null or a.ZTYPEUTI is not null";
			try
			{
				// This is the same probe as above; a failure skips the rest of this file.
				sQLiteCommand.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				sQLiteConnection.Close();
				continue;
			}
			sQLiteDataReader = sQLiteCommand.ExecuteReader();
			if (sQLiteDataReader.Read())
			{
				do
				{
					string text5 = string.Empty;
					string subGuid = string.Empty;
					string attachmentName = string.Empty;
					int num = 0;
					if (0 < sQLiteDataReader.FieldCount)
					{
						do
						{
							string name2 = sQLiteDataReader.GetName(num);
							string text6 = sQLiteDataReader.GetValue(num).ToString();
							if (name2 != null && name2.Length != 0 && text6 != null && text6.Length != 0)
							{
								if ("NoteAttachmentID" == name2)
								{
									text5 = text6;
								}
								else if ("NoteAttachmentSubID" == name2)
								{
									subGuid = text6;
								}
								else if ("NoteAttachmentFileName" == name2)
								{
									attachmentName = text6;
								}
							}
							num++;
						}
						while (num < sQLiteDataReader.FieldCount);
					}
					AttachmentInfo attachmentInfo = new AttachmentInfo
					{
						SubGuid = subGuid,
						AttachmentName = attachmentName
					};
					// Rows without an attachment identifier are dropped.
					if (!string.IsNullOrEmpty(text5) && !m_attachmentDictionary.ContainsKey(text5))
					{
						m_attachmentDictionary.Add(text5, attachmentInfo);
					}
				}
				while (sQLiteDataReader.Read());
			}
			sQLiteDataReader.Close();
			sQLiteCommand = sQLiteConnection.CreateCommand();
			sQLiteCommand.CommandText = "select ZSUMMARY, ZIDENTIFIER from ZICCLOUDSYNCINGOBJECT where ZSUMMARY is not null";
			try
			{
				sQLiteCommand.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				sQLiteConnection.Close();
				continue;
			}
			sQLiteDataReader = sQLiteCommand.ExecuteReader();
			if (sQLiteDataReader.Read())
			{
				do
				{
					string value = "";
					string text7 = value;
					string text8 = value;
					int num = 0;
					if (0 < sQLiteDataReader.FieldCount)
					{
						do
						{
							string name3 = sQLiteDataReader.GetName(num);
							string text9 = sQLiteDataReader.GetValue(num).ToString();
							if (name3 != null && name3.Length != 0 && text9 != null && text9.Length != 0)
							{
								if ("ZIDENTIFIER" == name3)
								{
									text7 = text9;
								}
								else if ("ZSUMMARY" == name3)
								{
									text8 = text9;
								}
							}
							num++;
						}
						while (num < sQLiteDataReader.FieldCount);
					}
					// A row with no ZIDENTIFIER is stored under the empty key, and only the first
					// such row is kept.
					if (!m_tableDictionary.ContainsKey(text7))
					{
						m_tableDictionary.Add(text7, text8);
					}
				}
				while (sQLiteDataReader.Read());
			}
			sQLiteDataReader.Close();
			sQLiteCommand = sQLiteConnection.CreateCommand();
			// Selects the objects whose entity is ICAccount; when there are several rows, the last
			// non-empty identifier becomes m_accountName.
			sQLiteCommand.CommandText = "select ZICCLOUDSYNCINGOBJECT.ZIDENTIFIER from Z_PRIMARYKEY left join ZICCLOUDSYNCINGOBJECT on ZICCLOUDSYNCINGOBJECT.Z_ENT = Z_PRIMARYKEY.Z_ENT where Z_PRIMARYKEY.Z_NAME = 'ICAccount'";
			try
			{
				sQLiteCommand.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				sQLiteConnection.Close();
				continue;
			}
			SQLiteDataReader sQLiteDataReader2 = sQLiteCommand.ExecuteReader();
			if (sQLiteDataReader2.Read())
			{
				do
				{
					int num = 0;
					// In a do-while, continue jumps to the Read condition, so a row with no
					// columns is skipped.
					if (0 >= sQLiteDataReader2.FieldCount)
					{
						continue;
					}
					do
					{
						string name4 = sQLiteDataReader2.GetName(num);
						string text10 = sQLiteDataReader2.GetValue(num).ToString();
						if (name4 != null && name4.Length != 0 && text10 != null && text10.Length != 0 && "ZIDENTIFIER" == name4)
						{
							m_accountName = text10;
						}
						num++;
					}
					while (num < sQLiteDataReader2.FieldCount);
				}
				while (sQLiteDataReader2.Read());
			}
			sQLiteDataReader2.Close();
			sQLiteConnection.Close();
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

	/// <summary>
	/// One note per row. NoteStore.sqlite rows carry the text in ZDATA (see DecodeNoteData); the
	/// old notes.sqlite rows carry it in ZCONTENT and are keyed by ZBODY. The data of a
	/// password-protected note is encrypted and is not decoded.
	/// </summary>
	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		if (!reader.Read())
		{
			return;
		}
		do
		{
			if (base.m_stopThread)
			{
				base.m_isParsed = false;
				break;
			}
			NoteInfoWrapper noteInfoWrapper = new NoteInfoWrapper();
			// Every note gets the account identifier that AnalysisPrepare found.
			noteInfoWrapper.Account = m_accountName;
			byte[] data = null;
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					if (text != null && text.Length != 0)
					{
						// "id" comes from the ZICNOTEDATA queries and ZBODY from the ZNOTE query;
						// both become the note Id.
						if ("id" == name || "ZBODY" == name)
						{
							noteInfoWrapper.Id = text;
						}
						else if ("ZTITLE" == name)
						{
							noteInfoWrapper.Title = text;
						}
						else if ("ZCONTENT" == name)
						{
							noteInfoWrapper.Content = text;
						}
						else if ("datetime" == name)
						{
							// The value is truncated to whole seconds, e.g. "700000000.9" gives
							// 700000000.
							noteInfoWrapper.ModifyTime = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("creattime" == name)
						{
							noteInfoWrapper.CreateTime = DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text)).UtcDateTime;
						}
						else if ("ZISPASSWORDPROTECTED" == name)
						{
							// Any value other than "0" sets the flag.
							noteInfoWrapper.IsPasswordProtected = "0" != text;
						}
						else if ("flag" == name)
						{
							noteInfoWrapper.IsDeleted = "0" != text;
						}
						else if ("data" == name)
						{
							// The blob is fetched again as its raw value; "as" leaves data null if
							// the column is not a byte array.
							data = reader.GetValue(num) as byte[];
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			// Only an unprotected note with a blob is decoded. Content is then taken from the
			// decoded text and becomes null if the blob is not gzip data. The Attachments list is
			// created only on this path.
			if (data != null && !noteInfoWrapper.IsPasswordProtected)
			{
				noteInfoWrapper.Attachments = new List<NoteAttachmentInfoWrapper>();
				noteInfoWrapper.Content = DecodeNoteData(data, noteInfoWrapper.Attachments);
			}
			m_datas.Add(noteInfoWrapper);
			if (m_callback != null)
			{
				m_callback.OnReceive(m_analysisType, noteInfoWrapper, (uint)m_datas.Count, m_total);
			}
		}
		while (reader.Read());
	}

	/// <summary>
	/// ZDATA is gzip-compressed protobuf: the root's field 2 is the document, the document's field 3
	/// the note, the note's field 2 its text and each field 5 an attribute run; a run's field 12
	/// (1 identifier, 2 type UTI) marks an attachment, which is added to attachments. Returns the
	/// text, or null for data that is no gzip stream.
	/// </summary>
	protected string DecodeNoteData(byte[] data, List<NoteAttachmentInfoWrapper> attachments)
	{
		byte[] array;
		try
		{
			using (GZipStream gZipStream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// The whole stream is inflated into memory before any field is parsed.
					gZipStream.CopyTo(memoryStream);
					array = memoryStream.ToArray();
				}
			}
		}
		catch (InvalidDataException)
		{
			return null;
		}
		string result = null;
		// ProtoFields.Read yields pairs of field number and bytes, and every matching field is
		// walked at each level. If the note's field 2 appears more than once, the text of the last
		// one is returned.
		foreach (KeyValuePair<int, byte[]> document in ProtoFields.Read(array))
		{
			if (2 != document.Key)
			{
				continue;
			}
			foreach (KeyValuePair<int, byte[]> note in ProtoFields.Read(document.Value))
			{
				if (3 != note.Key)
				{
					continue;
				}
				foreach (KeyValuePair<int, byte[]> field in ProtoFields.Read(note.Value))
				{
					if (2 == field.Key)
					{
						result = Encoding.UTF8.GetString(field.Value);
					}
					else if (5 == field.Key)
					{
						foreach (KeyValuePair<int, byte[]> run in ProtoFields.Read(field.Value))
						{
							if (12 == run.Key)
							{
								// Attachments are appended in the order their runs appear.
								attachments.Add(GetNoteAttachment(run.Value));
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// An attachment named in a note: its file under the account's Media folder when it has one,
	/// else its preview image, else the summary of a table or similar object.
	/// </summary>
	protected NoteAttachmentInfoWrapper GetNoteAttachment(byte[] attachmentInfo)
	{
		NoteAttachmentInfoWrapper noteAttachmentInfoWrapper = new NoteAttachmentInfoWrapper();
		foreach (KeyValuePair<int, byte[]> field in ProtoFields.Read(attachmentInfo))
		{
			if (1 == field.Key)
			{
				noteAttachmentInfoWrapper.Identifier = Encoding.UTF8.GetString(field.Value);
			}
			else if (2 == field.Key)
			{
				noteAttachmentInfoWrapper.TypeUti = Encoding.UTF8.GetString(field.Value);
			}
		}
		// A run without an identifier looks up the empty key.
		string identifier = noteAttachmentInfoWrapper.Identifier ?? string.Empty;
		AttachmentInfo attachmentInfo2;
		string text;
		// A media record with an empty file name falls through to the preview lookup.
		if (m_attachmentDictionary.TryGetValue(identifier, out attachmentInfo2) && attachmentInfo2.AttachmentName.Length != 0)
		{
			noteAttachmentInfoWrapper.FileName = attachmentInfo2.AttachmentName;
			// E.g. SubGuid "M1" and name "photo.jpg" give Accounts/<account>/Media/M1/photo.jpg in
			// the notes group.
			noteAttachmentInfoWrapper.LocalPath = GetNotesFileName("Media/" + attachmentInfo2.SubGuid + "/" + attachmentInfo2.AttachmentName);
		}
		else if (m_atcDictionary.TryGetValue(identifier, out text))
		{
			// The preview table maps the prefix to the full identifier, so an attachment "ABCD"
			// whose preview is "ABCD-1-0" gives Previews/ABCD-1-0.png.
			noteAttachmentInfoWrapper.FileName = text + ".png";
			noteAttachmentInfoWrapper.LocalPath = GetNotesFileName("Previews/" + noteAttachmentInfoWrapper.FileName);
		}
		else if (m_tableDictionary.TryGetValue(identifier, out text))
		{
			// A table or similar object has no file: its summary becomes the name and LocalPath
			// stays unset.
			noteAttachmentInfoWrapper.FileName = text;
		}
		// The type comes from the file name, which is unset when no lookup matched.
		noteAttachmentInfoWrapper.Type = Module1.ParseAttachmentType(noteAttachmentInfoWrapper.FileName);
		return noteAttachmentInfoWrapper;
	}

	/// <summary>
	/// The backup path of a file under the account's folder in the notes group.
	/// </summary>
	protected string GetNotesFileName(string pathInAccount)
	{
		// m_accountName is read at call time, so it must be set before notes are decoded. When it
		// is empty the path becomes "Accounts//..."; no existence check is made here.
		return GetDeviceFileInBackup("AppDomainGroup-group.com.apple.notes", "Accounts/" + m_accountName + "/" + pathInAccount);
	}
}
