/*
 * Reads bookmarks from a bookmarks SQLite database. AnalysisPrepare first collects folder titles
 * by id from every existing file in m_files. ProcessSqlReader then maps each bookmark row to a
 * BookmarkInfoWrapper and looks up its folder name through the row's parent id. Each bookmark is
 * added to m_datas and reported to m_callback as it is read.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.ExceptionServices;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Bookmark;
using TS.Foundation.Data.Restore;

public class SafariAnalysis : SqliteAnalysis
{
	/// <summary>
	/// Maps a folder id to its title; id 0 is "Root" unless a folder row has already claimed it.
	/// </summary>
	protected readonly Dictionary<int, string> m_folderDic;

	public SafariAnalysis()
		: base()
	{
		m_folderDic = new Dictionary<int, string>();
		bool flag = false;
		try
		{
			m_analysisType = RestoreOptionType.RO_Safari;
			// The first query gives a parent id for the folder lookup; the second has no parent
			// column, so its bookmarks get no Location.
			m_dbAnalyse.Add("select dav_generation, title, parent, url from bookmarks where url <>''");
			m_dbAnalyse.Add("select type,title,url from bookmarks where url <>''");
			m_calcCount.Add("select count(id) from bookmarks where url <>''");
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
			// A folder is a row with a url and at least one child.
			sQLiteCommand.CommandText = "select id, title from bookmarks where url is not null and num_children > 0";
			try
			{
				// Running the query once first means a file without this table or these columns
				// throws here; it is then closed and skipped.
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
					int value = 0;
					string text2 = "";
					int num = 0;
					if (0 < sQLiteDataReader.FieldCount)
					{
						do
						{
							string name = sQLiteDataReader.GetName(num);
							string text3 = sQLiteDataReader.GetValue(num).ToString();
							if (text3 != null && text3.Length != 0)
							{
								if ("id" == name)
								{
									// An id that does not parse stays 0, so that row takes the
									// root slot.
									int.TryParse(text3, out value);
								}
								else if ("title" == name)
								{
									text2 = text3;
								}
							}
							num++;
						}
						while (num < sQLiteDataReader.FieldCount);
					}
					// The first title seen for an id wins, across all files.
					if (!m_folderDic.ContainsKey(value))
					{
						m_folderDic.Add(value, text2);
					}
				}
				while (sQLiteDataReader.Read());
			}
			sQLiteDataReader.Close();
			sQLiteConnection.Close();
		}
		// The root entry is added after all files are read, so parents with id 0 resolve.
		if (!m_folderDic.ContainsKey(0))
		{
			m_folderDic.Add(0, "Root");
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
			if (base.m_stopThread)
			{
				base.m_isParsed = false;
				break;
			}
			BookmarkInfoWrapper bookmarkInfoWrapper = new BookmarkInfoWrapper();
			int num = 0;
			if (0 < reader.FieldCount)
			{
				do
				{
					string name = reader.GetName(num);
					string text = reader.GetValue(num).ToString();
					// dav_generation is read but never mapped.
					if (text != null && text.Length != 0 && "dav_generation" != name)
					{
						if ("title" == name)
						{
							bookmarkInfoWrapper.Name = text;
						}
						else if ("url" == name)
						{
							bookmarkInfoWrapper.Url = text;
						}
						else if ("parent" == name)
						{
							int key = 0;
							// A parent that does not parse becomes 0 and so shows as "Root"; an id
							// not in the table leaves Location unset.
							int.TryParse(text, out key);
							if (m_folderDic.ContainsKey(key))
							{
								bookmarkInfoWrapper.Location = m_folderDic[key];
							}
						}
					}
					num++;
				}
				while (num < reader.FieldCount);
			}
			m_datas.Add(bookmarkInfoWrapper);
			if (m_callback != null)
			{
				int num2 = m_datas.Count;
				// Progress is the number of items added so far against m_total.
				m_callback.OnReceive(m_analysisType, bookmarkInfoWrapper, (uint)num2, m_total);
			}
		}
		while (reader.Read());
	}
}
