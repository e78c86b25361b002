/*
 * Chooses a decoder for a backup manifest. Probing the file gives mbdbcodecSqlite when it is an
 * SQLite database whose Files table can be queried, and mbdbcodec otherwise. A version tag can
 * also pick the decoder directly. FreeMbdbDecode disposes a decoder when it implements
 * IDisposable.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Linq;

namespace iOSBackupAnalysis
{
    /// <summary>
    /// manifest 解析类
    /// Class 工厂
    /// </summary>
    public class mbdbFactory
    {
        /// <summary>
        /// mbdb解析类创建
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static IDecodeMbdb CreateMbdbDecode(string fn)
        {
            // A missing file yields null, so callers check the result before decoding.
            if(!File.Exists(fn)){
                return null;
            }

            IDecodeMbdb obj;
            if (CheckIsSqliteFiile(fn))
            {
                obj = new mbdbcodecSqlite();
            }
            else 
            {
                obj = new mbdbcodec();
            }
            return obj;
        }

        /// <summary>
        /// mbdb解析类创建,此函数用于指定平台版本
        /// </summary>
        /// <param name="version">平台版本</param>
        /// <returns></returns>
        public static IDecodeMbdb CreateMbdbDecode(tagMbdbVersion version)
        {
            IDecodeMbdb obj = null;

            // Tags other than IOS9 and IOS10 return null.
            switch (version)
            {
                case tagMbdbVersion.TAG_MBDB_VERSION_IOS9:
                    obj = new mbdbcodec();
                    break;

                case tagMbdbVersion.TAG_MBDB_VERSION_IOS10:
                    obj = new mbdbcodecSqlite();
                    break;
            }

            return obj;
        }

        /// <summary>
        /// 释放mbdb解析对象
        /// </summary>
        /// <param name="obj"></param>
        public static void FreeMbdbDecode(IDecodeMbdb obj)
        {
            if (null != obj)
            {
                IDisposable objClass = obj as IDisposable;
                if (null != objClass)
                {
                    objClass.Dispose();
                }
            }
        }

        /// <summary>
        /// 是否为SQlite文件
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        protected static bool CheckIsSqliteFiile(string fn)
        {
            var connection1 = new SQLiteConnection();
            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = fn;
            connection1.ConnectionString = csb.ToString();
            connection1.Open();
            var command1 = connection1.CreateCommand();
            // A SQLiteException from this query, such as a missing Files table, means the file is
            // not treated as SQLite; other exceptions are not caught here.
            command1.CommandText = "select * from Files";
            //判断是否异常
            try
            {
                command1.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                connection1.Close();
                return false;
            }
            connection1.Close();

            return true;
        }
    }
}
