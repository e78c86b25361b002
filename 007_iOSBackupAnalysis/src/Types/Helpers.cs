using System;
using System.IO;
using System.Xml.Serialization;

namespace TS.Common.Helper
{
    public static class ObjSerializer
    {
        /// <summary>
        /// Reads an object of the given type from an XML file written by XmlSerializer.
        /// </summary>
        public static object LoadXml(string path, Type type)
        {
            using (var stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }

    public static class DiskHelper
    {
        /// <summary>
        /// Bytes of all files below a folder.
        /// </summary>
        public static long GetFolderSize(string path)
        {
            long size = 0;
            foreach (var file in new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories))
            {
                size += file.Length;
            }
            return size;
        }
    }
}
