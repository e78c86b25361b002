/*
 * Holds the summary of one backup folder. Parse resets every field, records the folder and fills
 * the rest from ParseManifestPlist and ParseInfoPlist; the getters then return the stored values.
 * Size is measured lazily by UpdateBackupSize from the folder's disk usage. The class is exported
 * through MEF as IBackupInfoAnalysis, and Dispose has nothing to release.
 */
using System;
using System.ComponentModel.Composition;
using TS.Foundation;
using TS.Common.Helper;

namespace iOSBackupAnalysis
{
    /// <summary>
    /// 备份信息分析器
    /// </summary>
    [Export(typeof(IBackupInfoAnalysis))]
    public partial class BackupInfoAnalysis : IBackupInfoAnalysis, IDisposable
    {
        public BackupInfoAnalysis()
        {
            // Strings start empty rather than null, the date at DateTime's default, size 0 meaning
            // not yet measured, and options with all 32 bits set; Reset restores the same values.
            var str = "";
            m_Path = str;
            m_Version = str;
            m_Name = str;
            m_Display = str;
            m_Phone = str;
            m_ProductType = str;
            m_ProductVersion = str;
            m_SerialNumber = str;
            m_Date = new DateTime();
            m_Size = 0;
            m_Options = 0xFFFFFFFF;
            m_IsEncrypted = false;
            m_IsCustomized = false;
        }

        /// <summary>
        /// 复位
        /// </summary>
        public virtual void Reset()
        {
            m_Path = "";
            m_Version = "";
            m_Name = "";
            m_Display = "";
            m_Phone = "";
            m_ProductType = "";
            m_ProductVersion = "";
            m_SerialNumber = "";
            var time = new DateTime();
            m_Date = time;
            m_Size = 0;
            m_Options = 0xFFFFFFFF;
            m_IsEncrypted = false;
            m_IsCustomized = false;
        }

        /// <summary>
        /// 分析备份目录
        /// </summary>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public virtual bool Parse(string localPath)
        {
            // Null or empty input returns false without resetting, so values from an earlier Parse
            // stay readable.
            if (string.IsNullOrEmpty(localPath))
            {
                return false;
            }
            Reset();
            m_Path = localPath;
            // The result reports only the manifest parse; ParseInfoPlist still runs and its
            // outcome is not returned.
            var ret = ParseManifestPlist();
            ParseInfoPlist();

            return ret;
        }

        public virtual string GetPath()
        {
            return m_Path;
        }

        public virtual string GetVersion()
        {
            return m_Version;
        }

        public virtual string GetName()
        {
            return m_Name;
        }

        public virtual string GetDisplay()
        {
            return m_Display;
        }

        public virtual string GetPhone()
        {
            return m_Phone;
        }

        public virtual string GetProductType()
        {
            return m_ProductType;
        }

        public virtual string GetProductVersion()
        {
            return m_ProductVersion;
        }

        public virtual string GetSerial()
        {
            return m_SerialNumber;
        }

        public virtual DateTime GetDate()
        {
            return m_Date;
        }

        public virtual string GetUuid()
        {
            // No identifier is stored, so this returns an empty string.
            return "";
        }

        public virtual bool UpdateBackupSize()
        {
            // The folder is measured only while the size is 0, so later calls keep the first
            // figure even if the folder changes; the method returns true in every case.
            if (m_Size <= 0)
            {
                m_Size = (ulong)DiskHelper.GetFolderSize(m_Path);
            }
            return true;
        }

        public virtual ulong GetSize()
        {
            return m_Size;
        }

        public virtual bool IsEncrypted()
        {
            return m_IsEncrypted;
        }

        public virtual bool IsCustomized()
        {
            return m_IsCustomized;
        }

        public virtual uint GetOptions()
        {
            return m_Options;
        }


        #region IDisposable 成员

        /// <summary>
        /// Called by Dispose(true) only; there is no work to do here.
        /// </summary>
        private void ReleaseResources()
        {
        }

        /// <summary>
        /// 资源释放方法
        /// </summary>
        /// <param name="disposing"> 判断是否是用户自己调用Dispose（）方法</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        ///公共的Dispose（）方法，提供给对象用户调用
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region 私有数据成员

        // 备份目录
        private string m_Path;

        // 版本信息
        private string m_Version;

        // 设备文件目录名(备份时间_设备序列号)
        private string m_Name;

        // 设备名称(可以指定)
        private string m_Display;

        // 手机号码
        private string m_Phone;

        // 手机型号
        private string m_ProductType;

        //手机版本
        private string m_ProductVersion;

        // 手机序列号
        private string m_SerialNumber;

        // 备份时间
        private DateTime m_Date;

        // 备份大小
        private ulong m_Size;

        // 备份选项
        private uint m_Options;

        // 是否进行加密备份
        private bool m_IsEncrypted;

        // 是否进行定制备份
        private bool m_IsCustomized;

        #endregion
    }
}
