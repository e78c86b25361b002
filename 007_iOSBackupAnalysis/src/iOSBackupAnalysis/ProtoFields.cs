using System;
using System.Collections.Generic;

namespace iOSBackupAnalysis
{
    /// <summary>
    /// Reads the fields of protobuf messages (note data, Tango payloads).
    /// </summary>
    internal static class ProtoFields
    {
        /// <summary>
        /// The length-delimited fields of a protobuf message as (field number, bytes); varint and
        /// fixed-size fields are skipped. Reading stops at a group or a length past the end.
        /// </summary>
        public static List<KeyValuePair<int, byte[]>> Read(byte[] message)
        {
            List<KeyValuePair<int, byte[]>> list = new List<KeyValuePair<int, byte[]>>();
            int pos = 0;
            while (pos < message.Length)
            {
                ulong key = ReadVarint(message, ref pos);
                int wireType = (int)(key & 7);
                if (0 == wireType)
                {
                    ReadVarint(message, ref pos);
                }
                else if (1 == wireType)
                {
                    pos += 8;
                }
                else if (5 == wireType)
                {
                    pos += 4;
                }
                else
                {
                    if (2 != wireType)
                    {
                        break;
                    }
                    ulong length = ReadVarint(message, ref pos);
                    if (length > (ulong)(message.Length - pos))
                    {
                        break;
                    }
                    byte[] value = new byte[length];
                    Array.Copy(message, pos, value, 0, (int)length);
                    list.Add(new KeyValuePair<int, byte[]>((int)(key >> 3), value));
                    pos += (int)length;
                }
            }
            return list;
        }

        private static ulong ReadVarint(byte[] message, ref int pos)
        {
            ulong value = 0;
            int shift = 0;
            while (pos < message.Length && shift < 64)
            {
                byte b = message[pos++];
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }
                shift += 7;
            }
            return value;
        }

        /// <summary>
        /// The bytes of the first length-delimited field with the given number, or null.
        /// </summary>
        public static byte[] First(byte[] message, int field)
        {
            foreach (KeyValuePair<int, byte[]> pair in Read(message))
            {
                if (field == pair.Key)
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }
}
