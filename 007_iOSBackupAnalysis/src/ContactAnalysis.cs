/*
 * Builds the contact list from an address-book database and lets other analyses match a phone
 * number or email to contact names. AnalysisPrepare runs first and fills three lookups: label
 * numbers to label text and to type text from ABMultiValueLabel in m_files, and record ids to
 * thumbnail bytes from ABThumbnailImage in m_extfiles. ProcessSqlReader then merges the person
 * rows into ContactInfoWrapper items in m_datas, taking labels and thumbnails from those lookups.
 * AnalysisDone reports every contact once parsing ends, and pairContactNames searches m_datas, so
 * it only finds contacts after a parse has filled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SQLite;
using System.IO;

using TS.Foundation.Data.Restore;
using TS.Foundation.Data.Contact;
using TS.Common;

public class ContactAnalysis : SqliteAnalysis
{
	/// <summary>
	/// Label text keyed by the 1-based row position in ABMultiValueLabel, matched against the label
	/// column of each phone or email row.
	/// </summary>
	protected readonly Dictionary<int, String> m_labelDic;
	/// <summary>
	/// Type text for the same keys: the bracketed name for a built-in label, or "Other" for a
	/// custom one.
	/// </summary>
	protected readonly Dictionary<int, String> m_typeDic;
	/// <summary>
	/// Thumbnail bytes keyed by person record id; only the first image found for an id is kept.
	/// </summary>
	protected readonly Dictionary<int, byte[]> m_headerImage;

	/// <summary>
	/// construct
	/// </summary>
	public ContactAnalysis()
	{
		m_labelDic = new Dictionary<int, String>();
		m_typeDic = new Dictionary<int, String>();
		m_headerImage = new Dictionary<int, byte[]>();
		m_analysisType = RestoreOptionType.ContactInfo;

		// Spaces, dashes and parentheses are stripped from values here, as CallAnalysis strips
		// call addresses, so numbers compare as plain strings in pairContactNames. The left join
		// keeps a person with no phone or email as one row whose record_id and value are null.
		m_dbAnalyse.Add("select record_id,replace(replace(replace(replace(value,' ',''),'-',''),'(',''),')','') as value, label, First, Last, Middle, property, Organization, Note from ABPerson left join ABMultiValue on ABMultiValue.record_id = ABPerson.ROWID and (property = 3 or property = 4)");
		// Counts only phone and email rows that have a value, so persons without either are not
		// counted.
		m_calcCount.Add("select count(record_id) from ABMultiValue,ABPerson where ABMultiValue.record_id = ABPerson.ROWID and value is not null and (property = 3 or property = 4)");
	}

	/// <summary>
	/// Returns null when m_datas is null; otherwise one display name per match, in contact order,
	/// comparing ordinally and ignoring case against every phone and email. A contact matching on
	/// both an email and a phone appears twice, and an empty list means no match. The name is
	/// FirstName plus a space and LastName when LastName is non-empty: First "Ann", Last "Lee"
	/// gives "Ann Lee", and no first name gives " Lee".
	/// </summary>
	public List<String> pairContactNames(String number)
	{
		if (m_datas == null)
		{
			return null;
		}
		List<String> pairResult = new List<String>();
		for (int i = 0; i < m_datas.Count; i++)
		{
			ContactInfoWrapper info = (ContactInfoWrapper)m_datas[i];

			List<EmailInfoWrapper> emails = info.Emails;
			// Stops at the first matching email, so one contact adds at most one name from its
			// emails and at most one from its phones.
			for (int j = 0; emails != null && j  < emails.Count; j++)
			{
				if (emails[j].Email.Equals(number, StringComparison.OrdinalIgnoreCase))
				{
					pairResult.Add((info.FirstName != null ? info.FirstName : "") + ((info.LastName != null && info.LastName.Length > 0) ? " " + info.LastName : ""));
					break;
				}
			}

			List<PhoneNumberInfoWrapper> phones = info.PhoneNumbers;
			for (int j = 0; phones != null && j < phones.Count; j++)
			{
				if (phones[j].Number.Equals(number, StringComparison.OrdinalIgnoreCase))
				{
					pairResult.Add((info.FirstName != null ? info.FirstName : "") + ((info.LastName != null && info.LastName.Length > 0) ? " " + info.LastName : ""));
					break;
				}
			}
		}
		return pairResult;
	}

	protected override void AnalysisPrepare()
	{
		//read labelValue dictionary
		int labelNumber;
		String label;
		String typeInfo;

		// Each file restarts labelNumber at 1, so a later file in m_files overwrites the keys
		// written by an earlier one.
		for (int i = 0; i < m_files.Count; i++)
		{
			String filePath = m_files[i];
			if (!File.Exists(filePath))
			{
				continue;
			}

			using SQLiteConnection dbconnection = new SQLiteConnection();
			SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder();
			csb.DataSource = filePath;
			dbconnection.ConnectionString = csb.ConnectionString;
			dbconnection.Open();
			using SQLiteCommand cmd_key = dbconnection.CreateCommand();
			cmd_key.CommandText = "select * from ABMultiValueLabel";
			try
			{
				// Running the query once as a probe lets a file without ABMultiValueLabel be
				// skipped through SQLiteException instead of failing the whole analysis.
				cmd_key.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				dbconnection.Close();
				continue;
			}
			using SQLiteDataReader reader_key = cmd_key.ExecuteReader();
			labelNumber = 1;
			if (reader_key.Read())
			{
				do
				{
                    for (int n = 0; n < reader_key.FieldCount; n++)
					{
						String fieldName = reader_key.GetName(n);
						String fieldValue = reader_key.GetValue(n).ToString();

						if (fieldValue != null && fieldValue.Length != 0 && "value" == fieldName)
						{

							label = fieldValue;
							// A built-in label is wrapped in four marker characters on each side,
							// which Substring cuts off: "_$!<Mobile>!$_" has length 14, so
							// Substring(4, 6) gives "Mobile". The two fax names then get a space
							// for display.
							if (-1 != fieldValue.IndexOf("_$!<"))
							{
								typeInfo = fieldValue.Substring(4, fieldValue.Length - 8);
								if ("HomeFAX" == typeInfo)
								{
									typeInfo = "Home fax";
								}
								else if ("WorkFAX" == typeInfo)
								{
									typeInfo = "Work fax";
								}
								m_typeDic[labelNumber] = typeInfo;
								label = typeInfo;
							}
							else
							{
								m_typeDic[labelNumber] = "Other";
							}

							m_labelDic[labelNumber] = label;
						}
						
					}
					
					// Incremented for every row, even one with an empty value, so keys stay equal
					// to row positions.
					++labelNumber;
				} while (reader_key.Read());
			}
			reader_key.Close();

			dbconnection.Close();
		}

		//read header image
		for (int i = 0; m_extfiles != null && i < m_extfiles.Count; i++)
		{
			String filePath = m_extfiles[i];
			if (!File.Exists(filePath))
			{
				continue;
			}

			using SQLiteConnection dbconnection = new SQLiteConnection();
			SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder();
			csb.DataSource = filePath;
			dbconnection.ConnectionString = csb.ConnectionString;
			dbconnection.Open();
			using SQLiteCommand cmd_key = dbconnection.CreateCommand();
			// Only thumbnails with format 0 are read; the aliases are the column names the loop
			// below looks for.
			cmd_key.CommandText = "select record_id as ContactRecordID, data as ContactHeaderImageData\tfrom ABThumbnailImage where format = 0";
			try
			{
				cmd_key.ExecuteNonQuery();
			}
			catch (SQLiteException)
			{
				dbconnection.Close();
				continue;
			}
			using SQLiteDataReader reader_key = cmd_key.ExecuteReader();
			int contactRecordID = 0;
			byte[] contactHeaderImageData = null;
			if (reader_key.Read())
			{
				do
				{
					for (int n = 0; n < reader_key.FieldCount; n++)
					{
						String columnName = reader_key.GetName(n);
						if ("ContactRecordID" == columnName)
						{
							String crid = reader_key.GetValue(n).ToString();
							if (crid != null && crid.Length != 0)
							{
								int.TryParse(crid, out contactRecordID);
							}
						}
						else if ("ContactHeaderImageData" == columnName)
						{
							contactHeaderImageData = reader_key.GetValue(n) as byte[];
						}
					}

					// The first image per record id wins, across all files of m_extfiles as well.
					if (!m_headerImage.ContainsKey(contactRecordID))
					{
						m_headerImage.Add(contactRecordID, contactHeaderImageData);
					}

				} while (reader_key.Read());
			}
			reader_key.Close();
			dbconnection.Close();
		}
	}

	/// <summary>
	/// Rows of one person (one row per phone number or email) are joined into one contact, in the
	/// order the persons are first seen. A row without record_id is a person with neither, and is a
	/// contact of its own.
	/// </summary>
	protected override void ProcessSqlReader(SQLiteDataReader reader)
	{
		// Maps record_id text to its contact so later rows of the same person add to it; it lives
		// only for this reader.
		Dictionary<String, ContactInfoWrapper> persons = new Dictionary<String, ContactInfoWrapper>();
		if (reader.Read())
		{
			do
			{
				if (m_stopThread)
				{
					m_isParsed = false;
					break;
				}

				String recordID = "", value = "", first = "", last = "", middle = "", organization = "", note = "";
				int label = 0, property = 0;
				for (int n = 0; n < reader.FieldCount; n++)
				{
					String fieldName = reader.GetName(n);
					String fieldValue = reader.GetValue(n).ToString();
					if (fieldValue == null || fieldValue.Length == 0)
					{
						continue;
					}

					if ("record_id" == fieldName)
					{
						recordID = fieldValue;
					}
					else if ("value" == fieldName)
					{
						value = fieldValue;
					}
					else if ("label" == fieldName)
					{
						int.TryParse(fieldValue, out label);
					}
					else if ("First" == fieldName)
					{
						first = fieldValue;
					}
					else if ("Last" == fieldName)
					{
						last = fieldValue;
					}
					else if ("Middle" == fieldName)
					{
						middle = fieldValue;
					}
					else if ("property" == fieldName)
					{
						int.TryParse(fieldValue, out property);
					}
					else if ("Organization" == fieldName)
					{
						organization = fieldValue;
					}
					else if ("Note" == fieldName)
					{
						note = fieldValue;
					}
				}

				ContactInfoWrapper info;
				// Names, organization, note and thumbnail come only from the first row of a
				// person; later rows of that person only add a phone or email. An empty recordID
				// always makes a new contact that is never stored in persons.
				if (recordID.Length == 0 || !persons.TryGetValue(recordID, out info))
				{
					info = new ContactInfoWrapper();
					info.PhoneNumbers = new List<PhoneNumberInfoWrapper>();
					info.Emails = new List<EmailInfoWrapper>();
					if (first.Length != 0) info.FirstName = first;
					if (last.Length != 0) info.LastName = last;
					if (middle.Length != 0) info.MiddleName = middle;
					if (organization.Length != 0) info.Organization = organization;
					if (note.Length != 0) info.Note = note;
					int recordNumber;
					// Relies on AnalysisPrepare having filled m_headerImage before this reader
					// runs.
					if (int.TryParse(recordID, out recordNumber) && m_headerImage.ContainsKey(recordNumber))
					{
						info.Thumbnail = m_headerImage[recordNumber];
					}
					if (recordID.Length != 0)
					{
						persons.Add(recordID, info);
					}
					m_datas.Add(info);
				}

				if (value.Length != 0)
				{
					// A missing label leaves label at 0, which is never a key since keys start at
					// 1, so Label and Type stay null.
					String labelText = m_labelDic.ContainsKey(label) ? m_labelDic[label] : null;
					String typeText = m_typeDic.ContainsKey(label) ? m_typeDic[label] : null;
					// Property 3 rows become phone numbers and property 4 rows emails, the only
					// two values the query selects.
					if (3 == property)
					{
						PhoneNumberInfoWrapper phone = new PhoneNumberInfoWrapper();
						phone.Number = value;
						phone.Label = labelText;
						phone.Type = typeText;
						info.PhoneNumbers.Add(phone);
					}
					else if (4 == property)
					{
						EmailInfoWrapper email = new EmailInfoWrapper();
						email.Email = value;
						email.Label = labelText;
						email.Type = typeText;
						info.Emails.Add(email);
					}
				}
			} while (reader.Read());
		}
	}

	/// <summary>
	/// Contacts are reported only here, after all rows are merged, because a contact can still gain
	/// numbers until the reader ends; the total passed is m_datas.Count.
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


}
