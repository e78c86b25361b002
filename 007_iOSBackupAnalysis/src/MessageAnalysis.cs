/*
 * Reads text messages from a message database and groups them into conversations, one per address,
 * with attachments as separate contents. MessageWrapper is a helper analysis that reads the
 * attachment join and stores, per message id, parallel lists of backup path, MIME type and file
 * name. MessageAnalysis.AnalysisPrepare parses contacts from m_extfiles and runs MessageWrapper
 * over the same m_files, so ProcessSqlReader can look up a contact name and attachments for each
 * message row. ProcessMsg adds each content to its conversation in m_links and moves that
 * conversation to the front of m_datas, and AnalysisDone reports all conversations at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;

using TS.Foundation.Data.Restore;
using TS.Foundation.Data.Message;


public class MessageWrapper : SqliteAnalysis
{
	/// <summary>
	/// The three dictionaries are filled together in ProcessSqlReader, so for one message id the
	/// same index refers to the same attachment in each list.
	/// </summary>
	protected readonly Dictionary<int, List<String>> m_atcPathDic;
	protected readonly Dictionary<int, List<String>> m_atcMimeTypeDic;
	protected readonly Dictionary<int, List<String>> m_atcNameDic;

	public MessageWrapper()
	{
		m_atcPathDic = new Dictionary<int, List<string>>();
		m_atcMimeTypeDic = new Dictionary<int, List<string>>();
		m_atcNameDic = new Dictionary<int, List<string>>();

		m_analysisType = default(RestoreOptionType);
		// Each row is one attachment of one message; a message with several attachments gives
		// several rows, appended to its lists in reader order.
		m_dbAnalyse.Add("select message_attachment_join.message_id, filename, mime_type from message_attachment_join inner join attachment on message_attachment_join.[attachment_id] = attachment.ROWID");
	}

	/// <summary>
	/// Returns "" when the id is unknown or index is past the list end; MessageAnalysis relies on
	/// that "" to end its attachment loop.
	/// </summary>
	public String GetAtcPath(int atcid, int index)
	{
		if (m_atcPathDic.ContainsKey(atcid))
		{
			List<String> paths = m_atcPathDic[atcid];
			if (index < paths.Count)
			{
				return paths[index];
			}
		}
		return "";
	}
	/// <summary>
	/// Same lookup as GetAtcPath over the MIME type lists, with "" for a missing entry.
	/// </summary>
	public String GetAtcMimeType(int atcid, int index)
	{
		if (m_atcMimeTypeDic.ContainsKey(atcid))
		{
			List<String> types = m_atcMimeTypeDic[atcid];
			if (index < types.Count)
			{
				return types[index];
			}
		}
		return "";
	}
	/// <summary>
	/// Same lookup as GetAtcPath over the file name lists, with "" for a missing entry.
	/// </summary>
	public String GetAtcName(int atcid, int index)
	{
		if (m_atcNameDic.ContainsKey(atcid))
		{
			List<String> names = m_atcNameDic[atcid];
			if (index < names.Count)
			{
				return names[index];
			}
		}
		return "";
	}

	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		if (reader.Read())
		{
			do
			{
				if (m_stopThread) 
				{
					m_isParsed = false;
					break;
				}

				// messageID stays 0 when the column is empty, so such attachments collect under id
				// 0.
				int messageID = 0;
				String dbCol,dbContent;
				int colNum;
				String content;
				String path;
				String mimeType = content = path = dbContent = dbCol = "";

				for (colNum = 0; colNum < reader.FieldCount; ++colNum)
				{
					dbCol = reader.GetName(colNum);
					dbContent = reader.GetValue(colNum).ToString();

					if (dbContent != null && dbContent.Length != 0)
					{
						if ("message_id" == dbCol)
						{
							int.TryParse(dbContent, out messageID);
						}
						if ("mime_type" == dbCol)
						{
							mimeType = dbContent;
						}
						if ("filename" == dbCol)
						{
							//~/Library/SMS/Attachments/20/01/at_0_DF003862-8D20-46F9-AA9B-BE3ACA6FD4E4/image.tiff
							content = dbContent.Substring(2);
							// Substring(2) drops the leading "~/", leaving a path relative to the
							// device home that is mapped into MediaDomain and then to a full path
							// under m_backupPath.
							String strFileInBackup = BackupAnalysisUtilImpl.DeviceFileName2BackupName("MediaDomain", content);
							path = BackupAnalysisUtilImpl.GetFullFileNameInBackup(m_backupPath, strFileInBackup);
						}
					}
				}
				// A row without a filename adds nothing to any list, which keeps the three lists
				// the same length.
				if (!String.IsNullOrEmpty(content))
				{
					if (m_atcPathDic.ContainsKey(messageID))
					{
						m_atcPathDic[messageID].Add(path);
					}
					else
					{
						List<String> list = new List<String>();
						list.Add(path);
						m_atcPathDic.Add(messageID, list);
					}

					if (m_atcMimeTypeDic.ContainsKey(messageID))
					{
						m_atcMimeTypeDic[messageID].Add(mimeType);
					}
					else
					{
						List<String> list = new List<String>();
						list.Add(mimeType);
						m_atcMimeTypeDic.Add(messageID, list);
					}

					if (m_atcNameDic.ContainsKey(messageID))
					{
						m_atcNameDic[messageID].Add(Module1.GetFileNameEx(content));
					}
					else
					{
						List<String> list = new List<String>();
						list.Add(Module1.GetFileNameEx(content));
						m_atcNameDic.Add(messageID, list);
					}
				}
			} while (reader.Read());
		}
	}
}

public class MessageAnalysis : SqliteAnalysis
{
	protected ContactAnalysis m_contactAnalysis;
	protected MessageWrapper m_messageWrapper;

	public MessageAnalysis()
	{
		m_analysisType = RestoreOptionType.AllMessage;

		// The first two queries differ only in destination_caller_id; datetime is the converted
		// date while sort keeps the full date for ordering. Rows come oldest first, which
		// ProcessMsg turns into conversations ordered newest first.
		m_dbAnalyse.Add("select message.handle_id, substr(date, 0, 10) + 0978307200 as datetime, date as sort, text, message.service, not is_from_me as flags, replace(replace(id,' ',''),'-','') as address, message.ROWID, message.[cache_has_attachments], destination_caller_id, is_sent from message, chat_message_join, handle left join chat_handle_join where (message.[ROWID] = chat_message_join.[message_id] and chat_handle_join.[chat_id] = chat_message_join.[chat_id] and chat_handle_join.[handle_id] = handle.[ROWID] and text is not null and text is not '') order by sort");
		m_dbAnalyse.Add("select message.handle_id, substr(date, 0, 10) + 0978307200 as datetime, date as sort, text, message.service, not is_from_me as flags, replace(replace(id,' ',''),'-','') as address, message.ROWID, message.[cache_has_attachments], is_sent from message, chat_message_join, handle left join chat_handle_join where (message.[ROWID] = chat_message_join.[message_id] and chat_handle_join.[chat_id] = chat_message_join.[chat_id] and chat_handle_join.[handle_id] = handle.[ROWID] and text is not null and text is not '') order by sort");
		// The third query reads the older message table, where address is stripped of spaces,
		// dashes and parentheses and flags come from the table itself.
		m_dbAnalyse.Add("select date as datetime,replace(replace(replace(replace(address,' ',''),'-',''),'(',''),')','') as address,text,flags,recipients from message where text is not null");
		// Counts distinct handles or addresses, matching m_datas holding one item per conversation
		// rather than per message.
		m_calcCount.Add("select count(distinct(message.handle_id)) from message");
		m_calcCount.Add("select count(distinct(replace(replace(replace(replace(address,' ',''),'-',''),'(',''),')',''))) as address from message");
	}

	/// <summary>
	/// Fields are set to null after disposal so a repeated call does nothing.
	/// </summary>
	private void ReleaseSubAnalyses()
	{
		if (m_contactAnalysis != null)
		{
			m_contactAnalysis.Dispose();
			m_contactAnalysis = null;
		}
		if (m_messageWrapper != null)
		{
			m_messageWrapper.Dispose();
			m_messageWrapper = null;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// finally makes base.Dispose(true) run even when disposing a sub-analysis throws.
			try
			{
				ReleaseSubAnalyses();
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

	public override void CancelAnalysis()
	{
		m_stopThread = true;
		// Each field is read once into a local, so the null check and the call use the same object
		// even if ReleaseSubAnalyses nulls the field meanwhile. Both sub-analyses are cancelled
		// because AnalysisPrepare runs their parsing.
		MessageWrapper mw = m_messageWrapper;
		ContactAnalysis ca = m_contactAnalysis;
		if (ca != null)
		{
			ca.CancelAnalysis();
		}
		if (mw != null)
		{
			mw.CancelAnalysis();
		}
	}

	/// <summary>
	/// do extend "query"
	/// </summary>
	protected override void AnalysisPrepare()
	{
		// Checked before and between the sub-parses so a cancelled analysis skips the remaining
		// preparation.
		if (m_stopThread)
		{
			return;
		}

		if (m_extfiles != null && m_extfiles.Count != 0)
		{
			//read contact info
			m_contactAnalysis = new ContactAnalysis();
			m_contactAnalysis.SynParseData(m_extfiles, null, null);
			if (m_stopThread)
			{
				return;
			}
		}

		//fetch message attachment information directly, it will be faster.
		if (m_files != null && m_files.Count != 0)
		{
			// Reads the attachment tables of the same files the message queries run on, so
			// attachments can be found by message ROWID in ProcessSqlReader.
			m_messageWrapper = new MessageWrapper();
			m_messageWrapper.SynParseData(m_files, null, null);
		}
	}

	/// <summary>
	/// Conversations are reported only here because ProcessMsg keeps reordering m_datas until the
	/// last row; the first one reported has the latest message.
	/// </summary>
	protected override void AnalysisDone()
	{
		if (m_callback != null)
		{
			uint finishedCount = 0;
			for (int i = 0; i < m_datas.Count; i++)
			{
				finishedCount++;
				m_callback.OnReceive(m_analysisType, m_datas[i], finishedCount, (uint)m_datas.Count);
			}
		}
	}

	/// <summary>
	/// Each row is a message of the conversation with its address. flags is 1 for a received
	/// message in the newer queries (not is_from_me) and 2 in the old message table, where 3 is a
	/// sent one. A message with attachments gives one content per attachment.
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

			String address = "", text = "", localAccount = "";
			DateTime datetime = DateTime.MinValue;
			MessageType type = MessageType.Sent;
			int rowID = 0;
			bool hasAttachments = false;
			for (int i = 0; i < reader.FieldCount; i++)
			{
				String name = reader.GetName(i);
				String value = reader.GetValue(i).ToString();
				if (value == null || value.Length == 0)
				{
					continue;
				}

				if ("datetime" == name)
				{
					long seconds = 0;
					long.TryParse(value, out seconds);
					datetime = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
				}
				else if ("text" == name)
				{
					text = value;
				}
				else if ("flags" == name)
				{
					if ("1" == value || "2" == value)
					{
						type = MessageType.Received;
					}
				}
				else if ("address" == name)
				{
					address = value;
				}
				else if ("ROWID" == name)
				{
					int.TryParse(value, out rowID);
				}
				else if ("cache_has_attachments" == name)
				{
					// A value of "0" means no attachments; any other non-empty value starts the
					// attachment lookup.
					hasAttachments = "0" != value;
				}
				else if ("destination_caller_id" == name)
				{
					localAccount = value;
				}
			}

			// The name is only looked up for a new conversation, since ProcessMsg keeps the first.
			String contactName = "";
			if (m_contactAnalysis != null && !m_links.ContainsKey(address))
			{
				List<String> names = m_contactAnalysis.pairContactNames(address);
				if (names != null && names.Count != 0)
				{
					contactName = names[0];
				}
			}

			// The loop asks for index 0, 1, 2 and so on until GetAtcPath returns "", so atcCount
			// ends as the number of attachments found for this ROWID.
			int atcCount = 0;
			if (hasAttachments && m_messageWrapper != null)
			{
				String path;
				while ((path = m_messageWrapper.GetAtcPath(rowID, atcCount)).Length != 0)
				{
					String atcName = m_messageWrapper.GetAtcName(rowID, atcCount);
					MessageContentType contentType = ExplainMsgType(m_messageWrapper.GetAtcMimeType(rowID, atcCount));
					// Apple and String mean the MIME type gave no usable kind, so the file
					// extension decides instead.
					if (MessageContentType.ContentTypeApple == contentType || MessageContentType.ContentTypeString == contentType)
					{
						contentType = ExplainMsgTypeFromName(atcName);
					}
					ProcessMsg(address, localAccount, datetime, text, address, contactName, type, contentType, path, atcName);
					atcCount++;
				}
			}
			// Also covers a message flagged with attachments whose entries were not found, which
			// then keeps its text as one plain string content.
			if (0 == atcCount)
			{
				ProcessMsg(address, localAccount, datetime, text, address, contactName, type, MessageContentType.ContentTypeString, "", "");
			}
		} while (reader.Read());
	}

	/// <summary>
	/// sms keys are : location( xxx-xxx-xxx ), datetime, text, flags, address
	/// </summary>
	/// <param name="link"></param>
	/// <param name="datetime"></param>
	/// <param name="text"></param>
	/// <param name="address"></param>
	/// <param name="name"></param>
	/// <param name="flags"></param>
	/// <param name="media"></param>
	/// <param name="mediaTitle"></param>
	protected void ProcessMsg(String link, String localAccount, DateTime datetime, String text, String address, String name, MessageType flags, MessageContentType contentType, String media, String mediaTitle)
	{
		// link is the conversation key and address its shown number or email; ProcessSqlReader
		// passes the same address for both.
		MessageContentWrapper msg = new MessageContentWrapper();

		msg.Content = text;
		msg.ContentTypeFlag = contentType;
		msg.Date = datetime;
		msg.Type = flags;
		msg.Title = mediaTitle;

		// An attachment content holds the backup path in Content and the attachment name in Title,
		// so the message text is not kept on it.
		if (media.Length != 0)
		{
			msg.Content = media;
		}

		// Rows arrive oldest first, so moving the touched conversation to index 0 leaves m_datas
		// ordered by latest message: after rows for A, B, A the order is A, B. Contents within a
		// conversation stay oldest first.
		if (m_links.ContainsKey(link))
		{
			//move the message inst to head
			MessageInfoWrapper mif = (MessageInfoWrapper)m_links[link];
			if (mif != null)
			{
				mif.Contents.Add(msg);

				if (m_datas[0] != mif)
				{
					m_datas.Remove(mif);
					m_datas.Insert(0, mif);
				}
			}
		}
		else
		{
			// LocalAccount and Name are taken from the first message of a conversation only; Phone
			// and Email both hold address since it may be either.
			MessageInfoWrapper mif = new MessageInfoWrapper();

			mif.LocalAccount = localAccount;
			mif.Name = name;
			mif.Phone = address;
			mif.Email = address;
			mif.Contents = new List<MessageContentWrapper>();
			mif.Contents.Add(msg);
			m_datas.Insert(0, mif);
			m_links.Add(link, mif);
		}
	}

	/// <summary>
	/// Checks the MIME type by substring in the order image, audio, video: "image/jpeg" gives
	/// Picture, "text/vcard" gives Apple, and null or "" gives String.
	/// </summary>
	protected MessageContentType ExplainMsgType(String flags)
	{
		if (flags != null && flags.Length != 0)
		{
			if (-1 != flags.IndexOf("image"))
			{
				return MessageContentType.ContentTypePicture;
			}

			if (-1 != flags.IndexOf("audio"))
			{
				return MessageContentType.ContentTypeSoundClip;
			}

			if (-1 != flags.IndexOf("video"))
			{
				return MessageContentType.ContentTypeMovie;
			}
			else
			{
				return MessageContentType.ContentTypeApple;
			}
		}
		return MessageContentType.ContentTypeString;
	}

	/// <summary>
	/// Takes the text after the last dot and compares it ignoring case: "IMG_1.JPG" gives Picture,
	/// while "photo.jpeg" or a name without a dot gives Apple.
	/// </summary>
	protected MessageContentType ExplainMsgTypeFromName(String name)
	{
		String ext;
		int dotIndex = name.LastIndexOf('.');
		if (-1 != dotIndex)
		{
			ext = name.Substring(dotIndex+1);

			if (0 == String.Compare(ext, "png", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "jpg", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "bmp", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "tiff", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypePicture;
			}

			if (0 == String.Compare(ext, "mov", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "mp4", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "m4v", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypeMovie;
			}

			if (0 == String.Compare(ext, "mp3", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "aac", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypeSoundClip;
			}
			if (0 == String.Compare(ext, "doc", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "docx", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypeWord;
			}
			if (0 == String.Compare(ext, "ppt", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "pptx", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypePpt;
			}
			if (0 == String.Compare(ext, "xls", StringComparison.OrdinalIgnoreCase) || 0 == String.Compare(ext, "xlsx", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypeExcel;
			}
			if (0 == String.Compare(ext, "pdf", StringComparison.OrdinalIgnoreCase))
			{
				return MessageContentType.ContentTypePdf;
			}
		}
		
		return MessageContentType.ContentTypeApple;
	}

}
