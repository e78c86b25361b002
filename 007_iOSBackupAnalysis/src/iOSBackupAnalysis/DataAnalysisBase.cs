/*
 * Base for analysing one data type of a backup. A caller passes the data files, a callback and
 * extra files, and ProcessBackupPathAndType derives the backup root and layout from the first
 * file. OnExecute then runs on a new thread or on the caller's thread, bracketed by OnBegin and
 * OnEnd on the callback. Subclasses override OnExecute, append results to m_datas and poll
 * m_stopThread, which CancelAnalysis sets, to stop early. Results are read by index through
 * GetItemCount and GetItem.
 */
using System;
using System.Collections.Generic;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Restore;
using System.Threading;
using System.IO;
using TS.Common.Helper;

namespace iOSBackupAnalysis
{
    public class DataAnalysisBase : IBackupData, IDisposable
    {
        /// <summary>
        /// Contacts until a subclass assigns its own type; passed to OnBegin and OnEnd.
        /// </summary>
        protected RestoreOptionType m_analysisType;
        protected bool m_isParsed;
        protected List<string> m_files;
        protected List<string> m_extfiles;
        protected List<object> m_datas;
        protected IBackupAnalysisCallback m_callback;
        /// <summary>
        /// Set only by AsynParseData and cleared by Reset; IsAnalysing reads it.
        /// </summary>
        protected Thread m_thread;
        /// <summary>
        /// Cooperative stop flag: CancelAnalysis sets it, each new parse clears it, and OnExecute
        /// implementations check it between steps.
        /// </summary>
        protected bool m_stopThread;
        protected string m_backupPath;
        protected bool m_isInSubFolder;

        public DataAnalysisBase()
        {
            m_analysisType = RestoreOptionType.IOS_DATA_CONTACTS;
            m_isParsed = false;
            m_files = null;
            m_extfiles = null;
            m_datas = new List<object>();
            m_callback = null;
            m_thread = null;
            m_stopThread = false;
        }

        /// <summary>
        /// 获取数据类型
        /// </summary>
        /// <returns></returns>
        public virtual RestoreOptionType AnalysisType()
        {
            return m_analysisType;
        }

        /// <summary>
        /// 异步解析数据
        /// </summary>
        public virtual void AsynParseData(List<string> lf, IBackupAnalysisCallback callback, List<string> extfiles)
        {
            // Null arguments keep the values from an earlier call, so a repeat call can pass null
            // to reuse the previous file list, callback or extra files.
            if (null != lf)
            {
                m_files = lf;
            }
            if (null != callback)
            {
                m_callback = callback;
            }
            if (null != extfiles)
            {
                m_extfiles = extfiles;
            }

            // Root and layout are derived before the worker starts, since GetDeviceFileInBackup
            // inside OnExecute depends on m_backupPath.
            ProcessBackupPathAndType();

            Thread parsethread = new Thread(threadFun);
            m_thread = parsethread;
            m_stopThread = false;
            // Marked parsed as soon as the work is launched rather than when it finishes;
            // IsAnalysing tells whether it is still running.
            m_isParsed = true;

            parsethread.Start();
        }

        /// <summary>
        /// 同步解析数据
        /// </summary>
        public virtual void SynParseData(List<string> lf, IBackupAnalysisCallback callback, List<string> extfiles)
        {
            if (null != lf)
            {
                m_files = lf;
            }
            if (null != callback)
            {
                m_callback = callback;
            }
            if (null != extfiles)
            {
                m_extfiles = extfiles;
            }

            ProcessBackupPathAndType();
            m_isParsed = true;
            // Same steps as AsynParseData, but OnBegin, OnExecute and OnEnd all run on the
            // caller's thread before this returns, and m_thread is left as it was.
            threadFun();
        }

        /// <summary>
        /// 是否解析
        /// </summary>
        /// <returns></returns>
        public virtual bool IsParsed()
        {
            return m_isParsed;
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public virtual void Reset()
        {
            // Does not stop or wait for a running worker; it only drops the reference, after which
            // IsAnalysing reports false.
            m_files = null;
            m_extfiles = null;
            m_callback = null;
            m_isParsed = false;
            m_stopThread = false;
            m_thread = null;
            m_datas.Clear();
        }

        /// <summary>
        /// 获取项数
        /// </summary>
        /// <returns></returns>
        public virtual uint GetItemCount()
        {
            List<object> dlist;
            dlist = m_datas;
            if (null != dlist)
            {
                return (uint)dlist.Count;
            }

            return 0;
        }

        /// <summary>
        /// 获取项
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual object GetItem(uint index)
        {
            List<object> dlist;
            dlist = m_datas;
            // An index at or beyond the count returns null instead of throwing.
            if (null != dlist && index < dlist.Count)
            {
                return m_datas[(int)index];
            }

            return null;
        }

        /// <summary>
        /// 是否正在解析
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAnalysing()
        {
            var thread = this.m_thread;
            if(null != thread)
            {
                // A worker that is blocked or sleeping is still analysing until its thread ends.
                if (thread.IsAlive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 取消解析
        /// </summary>
        public virtual void CancelAnalysis()
        {
            // Only sets the flag; work ends at the next point where OnExecute checks it, and OnEnd
            // is still called afterwards.
            m_stopThread = true;
        }

        /// <summary>
        /// 解析处理线程函数，目前调用函数为OnExecute
        /// </summary>
        protected void threadFun()
        {
            // m_callback is copied to a local before each use, so a Reset that clears it between
            // the check and the call skips the notification rather than calling through null.
            var callback = m_callback;
            if (null != callback)
            {
                callback.OnBegin(this.m_analysisType);
            }

            OnExecute();

            callback = m_callback;
            if (null != callback)
            {
                callback.OnEnd(this.m_analysisType);
            }
        }

        /// <summary>
        /// 具体数据分析实现函数
        /// </summary>
        protected virtual void OnExecute()
        {
        }

        /// <summary>
        /// 从进度中获取备份目录并且判断目录是否深层构建
        /// 此处需要第一个参数为数据库参数
        /// </summary>
        protected void ProcessBackupPathAndType()
        {
            string subDir3;
            string fullpath;

            // With no files nothing changes, leaving root and layout from any earlier call.
            List<string> files = m_files;
            if (null != files && 0 != files.Count)
            {
                string sdbFile = m_files[0];
                var fullInfo = new FileInfo(sdbFile);
                // The first file decides the layout. A path containing "Manifest" (case-sensitive)
                // is taken as the manifest in the backup root; any other file is a data file whose
                // location shows the layout.
                if (sdbFile.IndexOf("Manifest") == -1)
                {
                    fullpath = fullInfo.DirectoryName;
                    // Info.plist beside the database marks the flat layout.
                    if (File.Exists(Path.Combine(fullpath, "Info.plist")))
                    {
                        m_isInSubFolder = false;
                        m_backupPath = fullpath;
                    }
                    else
                    {
                        // Removes the last three characters, the two-character hash folder and its
                        // separator, to reach the parent.
                        var base2Path = fullpath.Substring(0, fullpath.Length - 3);
                        // For a file in C:\B\ab the parent is C:\B. Info.plist there confirms the
                        // subfolder layout; otherwise the file's own folder is kept as a flat
                        // root.
                        if (File.Exists(Path.Combine(base2Path, "Info.plist")))
                        {
                            m_isInSubFolder = true;
                            m_backupPath = base2Path;
                        }
                        else
                        {
                            m_isInSubFolder = false;
                            m_backupPath = fullpath;
                        }
                    }
                }
                else
                {
                    var dataType = fullInfo.DirectoryName;
                    m_backupPath = dataType;

                    // The manifest's folder is the root, and the layout is subfolders only when
                    // 3d, 88 and e0 all exist there; these paths are joined with a backslash.
                    var subDir = dataType + @"\" + "3d";
                    var subDir2 = dataType + @"\" + "88";
                    subDir3 = dataType + @"\" + "e0";
                    if (Directory.Exists(subDir) && Directory.Exists(subDir2) && Directory.Exists(subDir3))
                    {
                        m_isInSubFolder = true;
                    }
                    else
                    {
                        m_isInSubFolder = false;
                    }
                }
            }
        }

        /// <summary>
        /// The full path in this backup of the device file domain-devicePath.
        /// </summary>
        protected string GetDeviceFileInBackup(string domain, string devicePath)
        {
            // Hashes domain and device path into the backup file name, then resolves it through
            // the shared per-path cache, which parses m_backupPath on first use instead of reading
            // m_isInSubFolder.
            return BackupAnalysisUtilImpl.GetFullFileNameInBackup(m_backupPath, BackupAnalysisUtilImpl.DeviceFileName2BackupName(domain, devicePath));
        }

        #region IDisposable 成员

        /// <summary>
        /// 资源释放方法
        /// </summary>
        /// <param name="disposing"> 判断是否是用户自己调用Dispose（）方法</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
