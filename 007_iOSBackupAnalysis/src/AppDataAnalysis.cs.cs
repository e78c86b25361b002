/*
 * Collects app files of one kind from a device backup by walking the backup's file index.
 * OnExecute creates a decoder for the first file in m_files and passes this object to it, and the
 * decoder calls OnMbdbDecode once for each entry. Entries that pass the domain, existence and
 * extension checks become AppFileInfo items in m_datas, named after the matching app in
 * m_appInfoDic, and are reported to m_callback only after decoding ends. Subclasses choose the
 * extensions, file type and analysis type in their constructors. CancelAnalysis and OnExecute
 * share m_mbdbObj under the monitor on this object, so a cancel can stop a decode that is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.AppFile;

public class AppDataAnalysis : DataAnalysisBase, IMbdbDecodeCallback
{
		/// <summary>
		/// App name and icon path, keyed by app identifier; OnMbdbDecode matches the part of the
		/// domain after the first '-' against these keys.
		/// </summary>
		protected readonly Dictionary<string, tagAppInfo> m_appInfoDic;

		/// <summary>
		/// Extensions including the leading dot; they are compared without regard to case.
		/// </summary>
		protected readonly List<string> m_typeFilter;

		/// <summary>
		/// Domains to accept; an empty list accepts every domain that passes the other checks.
		/// </summary>
		protected readonly List<string> m_domainFilter;

		protected AppFileType m_fileType;

		protected static object s_obj = new object();

		/// <summary>
		/// Decoder of the current run. OnExecute sets and clears it under the monitor on this
		/// object, so CancelAnalysis sees either no decoder or the live one.
		/// </summary>
		protected IDecodeMbdb m_mbdbObj;

		public AppDataAnalysis()
			: base()
		{
			m_appInfoDic = new Dictionary<string, tagAppInfo>();
			m_typeFilter = new List<string>();
			m_domainFilter = new List<string>();
			m_mbdbObj = null;
		}

		/// <summary>
		/// Frees the decoder through the factory and clears the field, so a second call does
		/// nothing.
		/// </summary>
		private void releaseMbdb()
		{
			IDecodeMbdb mbdbObj = m_mbdbObj;
			if (mbdbObj != null)
			{
				mbdbFactory.FreeMbdbDecode(mbdbObj);
				m_mbdbObj = null;
			}
		}

		/// <summary>
		/// Returns 1 to ask the decoder to stop and 0 to go on; every check below that rejects an
		/// entry returns 0, so decoding continues.
		/// </summary>
		public virtual int OnMbdbDecode(ulong process, ulong total, string domain, string path)
		{
			if (m_stopThread)
			{
				return 1;
			}
			if (domain != null && path != null)
			{
				if ("CameraRollDomain" == domain)
				{
					return 0;
				}
				// Only domains that contain '-' are taken, e.g. "AppDomain-com.example.reader".
				if (-1 == domain.IndexOf('-'))
				{
					return 0;
				}
				if (m_domainFilter.Count != 0 && -1 == m_domainFilter.IndexOf(domain))
				{
					return 0;
				}
				string backupName = BackupAnalysisUtilImpl.DeviceFileName2BackupName(domain, path);
				string fullFileNameInBackup = BackupAnalysisUtilImpl.GetFullFileNameInBackup(base.m_backupPath, backupName);
				// Entries whose file is not in the backup folder are skipped.
				if (!File.Exists(fullFileNameInBackup))
				{
					return 0;
				}
				// The extension runs from the last '.', so "Documents/book.PDF" gives ".PDF",
				// which matches ".pdf".
				int num = path.LastIndexOf('.');
				if (-1 == num)
				{
					return 0;
				}
				string value = path.Substring(num);
				for (int i = 0; i < m_typeFilter.Count; i++)
				{
					// The stop flag is checked on every filter entry as well, so a cancel takes
					// effect between comparisons.
					if (m_stopThread)
					{
						return 1;
					}
					if (m_typeFilter[i].Equals(value, StringComparison.OrdinalIgnoreCase))
					{
						AppFileInfo appFileInfo = new AppFileInfo();
						appFileInfo.AppDomainName = domain;
						appFileInfo.ApplicationName = domain;
						appFileInfo.ApplicationIcon = "";
						// The title is the part after the last '/', or the whole path when it has
						// no '/'.
						num = path.LastIndexOf('/');
						if (-1 == num)
						{
							appFileInfo.Title = path;
						}
						else
						{
							appFileInfo.Title = path.Substring(num + 1);
						}
						appFileInfo.LocalPath = fullFileNameInBackup;
						appFileInfo.FileType = m_fileType;
						FileInfo fileInfo = new FileInfo(fullFileNameInBackup);
						appFileInfo.Size = fileInfo.Length;
						// "AppDomain-com.example.reader" gives "com.example.reader", the key
						// looked up in m_appInfoDic.
						string text = ((-1 == domain.IndexOf('-')) ? domain : domain.Substring(domain.IndexOf('-') + 1));
						if (m_appInfoDic.ContainsKey(text))
						{
							tagAppInfo tagAppInfo = m_appInfoDic[text];
							appFileInfo.ApplicationName = tagAppInfo.m_name;
							appFileInfo.ApplicationIcon = tagAppInfo.m_iconPath;
						}
						else
						{
							// With no exact key, the first key in enumeration order that occurs
							// inside the identifier supplies the name and icon; with no such key,
							// the name stays the domain and the icon stays empty.
							Dictionary<string, tagAppInfo>.Enumerator enumerator = m_appInfoDic.GetEnumerator();
							if (enumerator.MoveNext())
							{
								while (true)
								{
									if (m_stopThread)
									{
										return 1;
									}
									string key = enumerator.Current.Key;
									if (-1 == text.IndexOf(key))
									{
										if (enumerator.MoveNext())
										{
											continue;
										}
										break;
									}
									tagAppInfo value2 = enumerator.Current.Value;
									appFileInfo.ApplicationName = value2.m_name;
									appFileInfo.ApplicationIcon = value2.m_iconPath;
									break;
								}
							}
						}
						base.m_datas.Add(appFileInfo);
					}
				}
				return 0;
			}
			return 0;
		}

		public override void CancelAnalysis()
		{
			// The flag is set before the lock is taken, so the decode callback already returns 1
			// while the decoder is being told to stop.
			m_stopThread = true;
			Monitor.Enter(this);
			if (m_mbdbObj != null)
			{
				m_mbdbObj.stopDecode();
			}
			Monitor.Exit(this);
		}

		/// <summary>
		/// Decodes the file index (m_files[0]) with this object as callback, then reports what
		/// OnMbdbDecode collected. The decoder is held under the lock CancelAnalysis takes, but the
		/// decoding itself runs outside it so that a cancel can reach the decoder.
		/// </summary>
		protected override void OnExecute()
		{
			m_datas.Clear();
			List<string> files = m_files;
			if (files == null || files.Count == 0 || m_stopThread)
			{
				return;
			}
			Monitor.Enter(this);
			m_mbdbObj = mbdbFactory.CreateMbdbDecode(files[0]);
			IDecodeMbdb mbdbObj = m_mbdbObj;
			Monitor.Exit(this);
			if (mbdbObj != null)
			{
				mbdbObj.decode(files[0], this);
			}
			Monitor.Enter(this);
			releaseMbdb();
			Monitor.Exit(this);
			// A cancelled run keeps whatever is already in m_datas, marks the result as not parsed
			// and reports nothing.
			if (m_stopThread)
			{
				m_isParsed = false;
				return;
			}
			if (m_callback != null)
			{
				for (int i = 0; i < m_datas.Count; i++)
				{
					// Each item is reported with its 1-based position out of the final count.
					m_callback.OnReceive(m_analysisType, m_datas[i], (uint)(i + 1), (uint)m_datas.Count);
				}
			}
		}

		/// <summary>
		/// Returns the text after the last '.', e.g. "com.example.reader" gives "reader"; returns
		/// empty when there is no dot or the dot is the last character.
		/// </summary>
		protected string ExplainAppName(string domain)
		{
			string result = "";
			int num = domain.LastIndexOf('.');
			if (-1 != num)
			{
				int num2 = num + 1;
				if (num2 < domain.Length)
				{
					result = domain.Substring(num2);
				}
			}
			return result;
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bCompletely)
		{
			// A full dispose frees the decoder first; base disposal sits in finally, so it still
			// runs if freeing throws.
			if (bCompletely)
			{
				try
				{
					releaseMbdb();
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
}
