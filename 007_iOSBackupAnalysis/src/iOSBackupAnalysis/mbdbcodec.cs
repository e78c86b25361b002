/*
 * Reads the binary manifest format sequentially and reports each record's domain and relative path
 * through the callback, with stream position and length as progress. Every string field is a
 * big-endian two-byte length followed by that many UTF-8 bytes, read by ReadString. Decoding stops
 * at end of file, when stopDecode sets m_stopDecode, or when the callback returns nonzero.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace iOSBackupAnalysis
{
    /// <summary>
    /// mbdb文件的基本格式解析
    /// </summary>
    public class mbdbcodec : IDecodeMbdb
    {
        public mbdbcodec()
            : base()
        {
        }
        
        public virtual void decode(string fn, IMbdbDecodeCallback callback)
        {
            // A missing file or null callback returns without any callback.
            if (File.Exists(fn) && (null != callback))
            {
                this.m_stopDecode = false;
                FileStream fs = null;
                int i, j;
                int r = 3;
                // Up to three open attempts, sleeping 200 ms after each IOException; if all fail
                // nothing is read. ReadWrite sharing lets another process keep the file open for
                // writing.
                do
                {
                    try
                    {
                        fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                    catch (IOException)
                    {
                        Debug.WriteLine("打开manifest.mbdb失败!");
                        Thread.Sleep(200);
                    }

                    if (fs != null)
                    {
                        break;
                    }

                    r--;
                } while (r != 0);

                if (fs != null)
                {
                    byte[] head = new byte[6];
                    // The first six bytes are a header and are skipped.
                    fs.Read(head, 0, 6);
                    if (fs.Position < fs.Length)
                    {
                        while (!this.m_stopDecode && (fs.Position < fs.Length))
                        {
                            string strDomain = ReadString(fs);
                            string strFileName = ReadString(fs);
                            // The three strings after domain and path are read only to advance the
                            // stream.
                            ReadString(fs);
                            ReadString(fs);
                            ReadString(fs);

                            byte[] buffer2 = new byte[40];
                            fs.Read(buffer2, 0, 40);
                            i = 0;
                            // The last of the 40 fixed bytes counts the name/value string pairs
                            // that follow; each pair is read and discarded.
                            j = buffer2[39];
                            if (0 < j)
                            {
                                while (!this.m_stopDecode && (i < j))
                                {
                                    ReadString(fs);
                                    ReadString(fs);
                                    i++;
                                }
                            }

                            // Position after the record over total length serves as progress; a
                            // nonzero return ends decoding.
                            if (this.m_stopDecode || (callback != null && callback.OnMbdbDecode((UInt64)fs.Position, (UInt64)fs.Length, strDomain, strFileName) != 0))
                            {
                                break;
                            }
                        }
                    }
                    fs.Close();
                }
            }
        }

        public virtual void stopDecode()
        {
            this.m_stopDecode = true;
        }

        protected string ReadString(FileStream fs)
        {
            if (null == fs)
            {
                return null;
            }

            ushort num = 0;
            int i, shiftnum;
            byte[] buffer = new byte[2];
            fs.Read(buffer, 0, 2);
            shiftnum = 0;
            i = 0;
            byte[] buffer2;
            int length = buffer.Length;
            if (0 < length)
            {
                do
                {
                    // Combines the two bytes high first: bytes 0x01 0x02 give (0x01 << 8) + 0x02 =
                    // 258 bytes to read.
                    num = (ushort)((ushort)((uint)num << shiftnum) + buffer[i]);
                    shiftnum += 8;
                    i++;
                } while (i < length);

                // 0xFFFF and 0 both mean an empty string with no bytes following.
                if (0xFFFF != num && 0 != num)
                {
                    buffer2 = new byte[num];
                    fs.Read(buffer2, 0, num);
                    return Encoding.UTF8.GetString(buffer2);
                }
            }

            return "";
        }

        #region 保护域

        protected bool m_stopDecode;

        #endregion
    }
}
