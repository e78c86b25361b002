/*
 * Runs SQL-based analysis over each database in m_files. OnExecute clears old results, then calls
 * AnalysisPrepare, AnalysisDBData, AnalysisDeleteData and AnalysisDone in that order, skipping the
 * rest once m_stopThread is set. Subclasses fill m_calcCount with counting queries and m_dbAnalyse
 * with data queries, and override ProcessSqlReader to turn rows into m_datas. Each list holds
 * alternatives tried in order, so several database schemas are covered by listing one query for
 * each.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using TS.Foundation.Data.Restore;

namespace iOSBackupAnalysis
{
    public class SqliteAnalysis : DataAnalysisBase
    {
        public SqliteAnalysis()
        {
        }

        /// <summary>
        /// Sum over all databases of the first nonzero count-query result; reset to 0 at the start
        /// of each OnExecute.
        /// </summary>
        protected uint m_total = 0;
        /// <summary>
        /// Index in m_files of the database being read, so ProcessSqlReader can tell which file the
        /// rows come from.
        /// </summary>
        protected int m_analysisDBIndex;

        protected readonly List<string> m_calcCount = new List<string>();

        protected readonly List<string> m_dbAnalyse = new List<string>();

        protected readonly Dictionary<string, object> m_links = new Dictionary<string, object>();

        /// <summary>
        /// Returns the integer in the first column of the first row, or 0 when the file is missing
        /// or the query raises SQLiteException.
        /// </summary>
        protected int SqlCalcCount(string name, string sql)
        {
            if (!File.Exists(name))
            {
                return 0;
            }

            var connection1 = new SQLiteConnection();
            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = name;
            connection1.ConnectionString = csb.ToString();
            connection1.Open();
            using var command1 = connection1.CreateCommand();
            command1.CommandText = sql;
            //捕获异常执行
            try
            {
                // Runs the query once as a probe; a query this database cannot run fails here, and
                // the count is taken as 0.
                command1.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                connection1.Close();
                return 0;
            }

            var reader = command1.ExecuteReader();
            reader.Read();
            int num = (int)reader.GetInt32(0);
            reader.Close();
            connection1.Close();

            return num;
        }

        protected virtual void ProcessSqlReader(SQLiteDataReader reader)
        {

        }

        protected override void OnExecute()
        {
            m_datas.Clear();
            var files = m_files;
            if (null != files && 0 != files.Count)
            {
                m_total = 0;
                if (!m_stopThread)
                {
                    AnalysisPrepare();
                    if (!m_stopThread)
                    {
                        AnalysisDBData();
                    }

                    if (!m_stopThread)
                    {
                        AnalysisDeleteData();
                    }

                    if (!m_stopThread)
                    {
                        AnalysisDone();
                    }
                }
            }
        }

        protected virtual void AnalysisPrepare()
        {
        }

        protected virtual void AnalysisDBData()
        {
            var fileCount = m_files.Count;
            for (int i = 0; i < fileCount && !m_stopThread; i++)
            {
                m_analysisDBIndex = i;
                var dbname = m_files[i];
                if (File.Exists(dbname))
                {
                    // Count queries are tried in order until one returns nonzero: with results 0
                    // then 12, m_total grows by 12 and later queries are not run.
                    if (0 != m_calcCount.Count)
                    {
                        for (int j = 0; j < m_calcCount.Count; ++j)
                        {
                            if (m_stopThread)
                            {
                                break;
                            }

                            var sql = m_calcCount[j];
                            var dataCount = SqlCalcCount(dbname, sql);
                            if (0 != dataCount)
                            {
                                m_total += (uint)dataCount;
                                break;
                            }
                        }
                    }

                    // Data queries are tried in order, each on its own connection. The first that
                    // runs without SQLiteException is read through ProcessSqlReader, and the
                    // remaining ones are skipped for this database.
                    for (int j = 0; j < m_dbAnalyse.Count && !m_stopThread; ++j)
                    {
                        using var connection1 = new SQLiteConnection();
                        var csb = new SQLiteConnectionStringBuilder();
                        csb.DataSource = dbname;
                        connection1.ConnectionString = csb.ToString();
                        connection1.Open();
                        using var command1 = connection1.CreateCommand();
                        command1.CommandText = m_dbAnalyse[j];
                        //捕获异常执行
                        try
                        {
                            command1.ExecuteNonQuery();
                        }
                        catch (SQLiteException)
                        {
                            // A failing query moves on to the next alternative for the same
                            // database.
                            connection1.Close();
                            continue;
                        }

                        // Disposed at the end of this pass even when ProcessSqlReader throws.
                        using var reader = command1.ExecuteReader();
                        ProcessSqlReader(reader);
                        reader.Close();
                        connection1.Close();
                        break;
                    }
                }
            }
        }

        protected virtual void AnalysisDeleteData()
        {
        }

        protected virtual void AnalysisDone()
        {
        }


        /// <summary>
        /// 资源释放方法
        /// </summary>
        /// <param name="disposing"> 判断是否是用户自己调用Dispose（）方法</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Both branches end in the base Dispose, which has nothing to release.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                // 析构, 即非用户自己调用Dispose（）方法
                base.Dispose(disposing);
            }
        }
    }
}
