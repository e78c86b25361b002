/*
 * Reads a manifest stored as SQLite. For each row of the Files table whose flags column equals 1,
 * it reports the domain and relativePath through the callback. It first counts those rows to get a
 * total, then walks them with a reader, passing a 1-based row number and that total as progress.
 * Decoding ends after the last row, when the callback returns nonzero, or when stopDecode sets
 * m_stopDecode.
 */
using System;
using System.IO;
using System.Data.SQLite;

namespace iOSBackupAnalysis
{
    /// <summary>
    /// 解析manifest.db文件
    /// </summary>
    public class mbdbcodecSqlite : IDecodeMbdb
    {
        public mbdbcodecSqlite()
            : base()
        {
        }

        public virtual void decode(string fn, IMbdbDecodeCallback callback)
        {
            // A null or missing file, or a null callback, returns without any callback.
            if (null != fn && File.Exists(fn) && null != callback)
            {
                this.m_stopDecode = false;
                int i;
                using SQLiteConnection connection2 = new SQLiteConnection();
                SQLiteConnectionStringBuilder csb;
                SQLiteConnectionStringBuilder csb2 = new SQLiteConnectionStringBuilder();
                UInt64 count = 0;
                csb2.DataSource = fn;
                connection2.ConnectionString = csb2.ToString();
                connection2.Open();

                using SQLiteCommand command2 = connection2.CreateCommand();
                // The count runs on its own connection, which is closed before the row query opens
                // a second one.
                command2.CommandText = "select count(*) as total from Files where flags = 1";
                //捕获异常
                try
                {
                    // Probe: if the file cannot run the query, for example because it has no Files
                    // table, decoding ends with no callback.
                    command2.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                    connection2.Close();
                    return;
                }

                using SQLiteDataReader reader2 = command2.ExecuteReader();
                reader2.Read();
                UInt64 total = (UInt64)reader2.GetInt32(0);
                connection2.Close();

                using SQLiteConnection connection1 = new SQLiteConnection();
                csb = new SQLiteConnectionStringBuilder();
                csb.DataSource = fn;
                connection1.ConnectionString = csb.ToString();
                connection1.Open();
                using SQLiteCommand command1 = connection1.CreateCommand();
                command1.CommandText = "select * from Files where flags = 1";
                //捕获异常
                try
                {
                    command1.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                    connection1.Close();
                    return;
                }

                using SQLiteDataReader reader = command1.ExecuteReader();

                // No matching rows means the callback is never called.
                if (reader.Read())
                {
                    string strDomain;
                    string strFileName;
                    string value;
                    while (!this.m_stopDecode)
                    {

                        // Cleared for each row so a row without a domain or path reports null
                        // rather than the previous row's value.
                        strDomain = null;
                        strFileName = null;

                        i = 0;
                        if (0 < reader.FieldCount)
                        {
                            while (!this.m_stopDecode && (i < reader.FieldCount))
                            {
                                string key = reader.GetName(i);
                                value = reader.GetValue(i).ToString();
                                // Columns are matched by name; fileID and empty values are
                                // skipped, and columns other than domain and relativePath are
                                // ignored.
                                if (null != value && value.Length != 0 && "fileID" != key)
                                {
                                    if ("domain" == key)
                                    {
                                        strDomain = value;
                                    }
                                    else if ("relativePath" == key)
                                    {
                                        strFileName = value;
                                    }
                                }

                                i++;
                            }
                        }

                        // With a total of 50 the callback receives 1 of 50, 2 of 50, up to 50 of
                        // 50.
                        count++;

                        // The callback runs before the reader advances; the loop ends on a nonzero
                        // return or when Read finds no more rows.
                        if (callback.OnMbdbDecode(count, total, strDomain, strFileName) != 0 || !reader.Read())
                        {
                            break;
                        }
                    }
                }
                connection1.Close();
            }
        }

        public virtual void stopDecode()
        {
            this.m_stopDecode = true;
        }

        #region 保护域

        protected bool m_stopDecode;

        #endregion
    }
}
