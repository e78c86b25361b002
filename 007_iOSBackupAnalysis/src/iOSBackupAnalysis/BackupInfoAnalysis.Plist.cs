/*
 * Reads Manifest.plist and Info.plist from the backup folder into the BackupInfoAnalysis fields.
 * ReadPlist returns null for a file that is missing, fails to parse or has no dictionary at its
 * root, and the callers then report false. GetString and GetDate fall back to the field's current
 * value, so each read overwrites only the keys it finds.
 */
using System;
using System.IO;
using Claunia.PropertyList;

namespace iOSBackupAnalysis
{
    public partial class BackupInfoAnalysis
    {
        /// <summary>
        /// Reads Manifest.plist (binary or XML); false when it is missing or not a dictionary.
        /// </summary>
        protected virtual bool ParseManifestPlist()
        {
            // The folder name is set even when the manifest is missing. Trailing separators of
            // either kind are trimmed first so that the last folder name is taken.
            m_Name = new DirectoryInfo(m_Path.TrimEnd('\\', '/')).Name;
            var dict = ReadPlist("Manifest.plist");
            if (null == dict)
            {
                return false;
            }

            m_Version = GetString(dict, "Version", m_Version);
            m_Date = GetDate(dict, "Date", m_Date);
            // IsEncrypted changes only when it is stored as a number; any other type leaves the
            // previous value.
            if (dict.ObjectForKey("IsEncrypted") is NSNumber encrypted)
            {
                m_IsEncrypted = encrypted.ToBool();
            }
            // Lockdown values are read only when Lockdown is a nested dictionary.
            if (dict.ObjectForKey("Lockdown") is NSDictionary lockdown)
            {
                m_ProductVersion = GetString(lockdown, "ProductVersion", m_ProductVersion);
                m_ProductType = GetString(lockdown, "ProductType", m_ProductType);
                m_SerialNumber = GetString(lockdown, "SerialNumber", m_SerialNumber);
                m_Display = GetString(lockdown, "DeviceName", m_Display);
            }
            return true;
        }

        /// <summary>
        /// Reads Info.plist; its values take the place of those from the manifest.
        /// </summary>
        protected virtual bool ParseInfoPlist()
        {
            var dict = ReadPlist("Info.plist");
            if (null == dict)
            {
                return false;
            }

            m_Display = GetString(dict, "Device Name", m_Display);
            // Display Name is read after Device Name, so when both are present Display Name wins.
            m_Display = GetString(dict, "Display Name", m_Display);
            m_Phone = GetString(dict, "Phone Number", m_Phone);
            m_ProductType = GetString(dict, "Product Type", m_ProductType);
            m_ProductVersion = GetString(dict, "Product Version", m_ProductVersion);
            m_SerialNumber = GetString(dict, "Serial Number", m_SerialNumber);
            m_Date = GetDate(dict, "Last Backup Date", m_Date);
            return true;
        }

        private NSDictionary ReadPlist(string fileName)
        {
            var path = Path.Combine(m_Path, fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                // PropertyListParser tells binary from XML form itself. Any exception, or a root
                // that is not a dictionary, yields null.
                return PropertyListParser.Parse(path) as NSDictionary;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetString(NSDictionary dict, string key, string defaultValue)
        {
            var value = dict.ObjectForKey(key);
            // Any present value, whatever its type, becomes text through ToString, so a number
            // gives its text form.
            return null != value ? value.ToString() : defaultValue;
        }

        private static DateTime GetDate(NSDictionary dict, string key, DateTime defaultValue)
        {
            // Only an NSDate counts; a date stored as a string keeps the default.
            return dict.ObjectForKey(key) is NSDate date ? date.Date : defaultValue;
        }
    }
}
