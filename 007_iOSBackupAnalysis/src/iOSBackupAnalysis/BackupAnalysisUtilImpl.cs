/*
 * Maps an iOS backup folder and device file names to paths inside it. Parse reads the backup's
 * info through BackupInfoAnalysis and takes the major product version. It then decides whether
 * files sit in two-character subfolders (the 3d, 88 and e0 folders all present) or flat in the
 * root. GetFullFileName and GetExpandAnalysisFileName build paths from that flag. The static
 * GetFullFileNameInBackup runs Parse once per backup path and caches the flag in s_dic, and
 * DeviceFileName2BackupName gives the hashed names those path builders take.
 */
using System;
using System.Collections.Generic;
using TS.Foundation;
using TS.Foundation.Data.Restore;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace iOSBackupAnalysis {

    /// <summary>
    /// 备份分析工具函数实现类
    /// </summary>
    public partial class BackupAnalysisUtilImpl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="backupPath">备份目录</param>
        public BackupAnalysisUtilImpl(string backupPath)
        {
            // Starts with the flat layout, an unknown version of 0 and nothing parsed; Parse fills
            // these in for the given folder.
            m_isInSubFolder = false;
            m_versionNum = 0;
            m_bIsParsed = false;
            m_strBackupPath = backupPath;
        }

        /// <summary>
        /// 重定义备份目录
        /// </summary>
        /// <param name="backupPath"></param>
        public virtual void ResetBackupPath(string backupPath)
        {
            // The comparison ignores case, so a path that differs only in case keeps the current
            // state. Any other path clears layout, version and the parsed flag so the next Parse
            // inspects the new folder.
            if (!m_strBackupPath.Equals(backupPath, StringComparison.OrdinalIgnoreCase))
            {
                m_strBackupPath = backupPath;
                m_bIsParsed = false;
                m_isInSubFolder = false;
                m_versionNum = 0;
            }
        }

        /// <summary>
        /// 得到参与扩展分析的文件名列表
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回文件列表</returns>
        public virtual List<string> GetExpandAnalysisFileName(RestoreOptionType type)
        {
            var flist = new List<string>();

            // Returns the extra files a data type needs beyond its own data. Types not listed give
            // null rather than an empty list, so callers have to check for null.
            switch (type)
            {
                case RestoreOptionType.IOS_DATA_MMS:
                case RestoreOptionType.IOS_DATA_WECHAT:
                case RestoreOptionType.IOS_DATA_CHATROOM_CONTACT:
                    // These chat types also need the contact data, so they reuse whatever
                    // GetAnalysisFileName returns for contacts.
                    flist = this.GetAnalysisFileName(RestoreOptionType.IOS_DATA_CONTACTS);
                    break;

                case RestoreOptionType.IOS_DATA_CONTACTS:
                    {
                        // A fixed hashed backup file name, resolved against the root or its
                        // two-character subfolder according to m_isInSubFolder, which Parse sets.
                        var fileName = GetFullFileName("cd6702cea29fe89cf280a76794405adb17f9a0ee");
                        flist.Add(fileName);
                    }
                    break;

                case RestoreOptionType.IOS_DATA_MPPASSWD:
                case RestoreOptionType.IOS_DATA_APPLICATION:
                case RestoreOptionType.DATA_COLLECT_DEVICEINFO:
                    {
                        // RestoreApplications.plist in the root is preferred; when it is missing,
                        // Info.plist is returned without checking that it exists.
                        var uuidFile = Path.Combine(m_strBackupPath, "RestoreApplications.plist");
                        if (File.Exists(uuidFile))
                        {
                            flist.Add(uuidFile);
                        }
                        else
                        {
                            uuidFile = Path.Combine(m_strBackupPath, "Info.plist");
                            flist.Add(uuidFile);
                        }
                    }
                    break;
                default:
                    return null;
            }

            return flist;
        }

        /// <summary>
        /// 将备份中备份的文件名转换为备份目录的文件绝对路径
        /// </summary>
        /// <param name="backupPath">备份目录</param>
        /// <param name="fileName">备份中备份的文件名</param>
        /// <returns></returns>
        public static string GetFullFileNameInBackup(string backupPath, string fileName)
        {
            bool isSubDir;
            // s_dic is shared by all instances and threads, so the lookup and insert happen under
            // one lock. The first call for a path parses that backup inside the lock, and later
            // calls read the cached flag. Keys compare as given, so the same folder written with
            // other case or a trailing separator is parsed again.
            lock (s_dic)
            {
                if (s_dic.ContainsKey(backupPath))
                {
                    isSubDir = s_dic[backupPath];
                }
                else
                {
                    var analysis = new BackupAnalysisUtilImpl(backupPath);
                    analysis.Parse();
                    isSubDir = analysis.m_isInSubFolder;
                    s_dic.Add(backupPath,isSubDir);
                }
            }

            if (isSubDir)
            {
                // The subfolder layout stores each file under the folder named by its first two
                // characters, so a name starting "ab12" resolves to backupPath\ab\ab12…; such
                // names need at least two characters.
                var subDir = fileName.Substring(0, 2);
                return Path.Combine(backupPath, subDir, fileName);
            }

            return Path.Combine(backupPath, fileName);
        }

        /// <summary>
        /// 根据ios域名转化为ios上的路径名
        /// </summary>
        /// <param name="domain">ios域名</param>
        /// <param name="devicePath">ios上的路径</param>
        /// <returns>返回文件在ios上的保存路径</returns>
        public static string DeviceFileName2BackupName(string domain, string devicePath)
        {
            // Backup file names are the SHA-1 of the UTF-8 text "domain-devicePath", written as 40
            // lower-case hex digits, two per byte of the 20-byte hash.
            var fileName = string.Format("{0}-{1}", domain, devicePath);
            var sha1 = new SHA1CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(fileName);
            var result = sha1.ComputeHash(bytes);
            sha1.Clear();

            var fullName = "";
            for (var i = 0; i < result.Length; i++)
            {
                fullName += result[i].ToString("x2");
            }
            return fullName;
        }

        /// <summary>
        /// 是否有定制
        /// </summary>
        /// <param name="type"></param>
        /// <returns>定制返回真，未定制返回假</returns>
        public bool IsCustomized(RestoreOptionType type)
        {
            var ret = false;

            // A type counts as customized when its marker exists under the backup root:
            // Contacts\Contacts.xml, Bookmarks\Bookmarks.xml or ts_photo.db. Voicemail and OWC are
            // customized in every case, and any other type never is.
            switch (type)
            {
                case RestoreOptionType.IOS_DATA_CONTACTS:
                    {
                        var folderName = Path.Combine(m_strBackupPath, "Contacts", "Contacts.xml");
                        if (File.Exists(folderName)) ret = true;
                       
                    }

                    break;

                case RestoreOptionType.IOS_DATA_BOOKMARK:
                    {
                        var fileName = Path.Combine(m_strBackupPath, "Bookmarks", "Bookmarks.xml");
                        if (File.Exists(fileName))
                            ret = true;
                    }
                    break;

                case RestoreOptionType.IOS_DATA_PHOTO:
                    {
                        var fileName = Path.Combine(m_strBackupPath, "ts_photo.db");
                        if (File.Exists(fileName))
                            ret = true;
                    }
                    break;

                case RestoreOptionType.IOS_DATA_VOICEMAIL:
                case RestoreOptionType.IOS_DATA_OWC:
                    ret = true;
                    break;
            }

            return ret;
        }

        #region 保护和内部函数

        protected void Parse()
        {
            // Does nothing for an empty path or once m_bIsParsed is set. The separator is appended
            // so BackupInfoAnalysis and later Path.Combine calls get a root ending in one.
            if (!m_bIsParsed && 0 != m_strBackupPath.Length)
            {
                var tstr = m_strBackupPath[m_strBackupPath.Length-1];
                if (tstr != '\\' && tstr != '/')
                {
                    m_strBackupPath += Path.DirectorySeparatorChar;
                }
                var plistAnalysis = new BackupInfoAnalysis();
                if (plistAnalysis.Parse(m_strBackupPath))
                {
                    //需要处理新旧备份区别
                    var productVersion = plistAnalysis.GetProductVersion();
                    // Only the major version is kept: for "10.3" the dot is at index 2,
                    // Substring(0, 2) gives "10" and m_versionNum becomes 10.
                    var idx = productVersion.IndexOf(".");
                    var num = int.Parse(productVersion.Substring(0, idx));
                    m_versionNum = num;

                    // Only major version 10 and above may use subfolders, and only when 3d, 88 and
                    // e0 all exist; earlier versions are treated as flat.
                    if (num >= 10)
                    {
                        var subDir = Path.Combine(m_strBackupPath, "3d");
                        var subDir2 = Path.Combine(m_strBackupPath, "88");
                        var subDir3 = Path.Combine(m_strBackupPath, "e0");
                        if (Directory.Exists(subDir) && Directory.Exists(subDir2) && Directory.Exists(subDir3))
                        {
                            m_isInSubFolder = true;
                        }
                        else
                        {
                            m_isInSubFolder = false;
                        }
                    }
                    else
                    {
                        m_isInSubFolder = false;
                    }
                }
                else
                {
                    // When the info cannot be read, the three subfolders alone decide. If they are
                    // present, the version is taken as 10 with subfolders; otherwise it is the
                    // unknown version 0 with a flat layout.
                    var subDir = Path.Combine(m_strBackupPath, "3d");
                    var subDir2 = Path.Combine(m_strBackupPath, "88");
                    var subDir3 = Path.Combine(m_strBackupPath, "e0");
                    if (Directory.Exists(subDir) && Directory.Exists(subDir2) && Directory.Exists(subDir3))
                    {
                        m_versionNum = 10;
                        m_isInSubFolder = true;
                    }
                    else
                    {
                        m_versionNum = 0;
                        m_isInSubFolder = false;
                    }
                }
            }
        }

        protected string GetFolderName(string filename)
        {
            // First two characters of a backup file name, which name its subfolder under the
            // subfolder layout.
            var folder = filename.Substring(0, 2);
            return folder;
        }

        protected string GetFullFileName(string filename)
        {
            var fileName = "";

            // Same path rule as GetFullFileNameInBackup, but it uses this instance's path and flag
            // instead of the shared cache.
            if (m_isInSubFolder)
            {
                var subDir = filename.Substring(0, 2);
                fileName = Path.Combine(m_strBackupPath, subDir, filename);
            }
            else
            {
                fileName = Path.Combine(m_strBackupPath, filename);
            }

            return fileName;
        }

        /// <summary>
        /// Maps each backup path to its subfolder flag; GetFullFileNameInBackup fills it and
        /// nothing here removes entries.
        /// </summary>
        protected static readonly Dictionary<string, bool> s_dic = new Dictionary<string, bool>();

        #endregion

        #region 保护变量

        /// <summary>
        /// True when backup files live in two-character subfolders of the root rather than in the
        /// root itself.
        /// </summary>
        protected bool m_isInSubFolder;
        /// <summary>
        /// Major iOS version of the backup, 10 when inferred only from the subfolders, 0 when
        /// unknown.
        /// </summary>
        protected int m_versionNum;
        protected bool m_bIsParsed;
        protected string m_strBackupPath;

        #endregion
    }
}
