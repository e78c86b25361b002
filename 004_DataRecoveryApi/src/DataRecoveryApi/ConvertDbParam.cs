/*
 * Holds the settings of one conversion request: restore type, OS version, input, output and temp
 * folders, and input info. They are set once in the constructor, and only the type is read back
 * here.
 */
using DataRecoveryApi;
namespace DataRecoveryApi
{
    public class ConvertDbParam
    {
        /// <summary>
        /// osVersion is the second argument, and all values are stored as given, with no null or
        /// path checks.
        /// </summary>
        public ConvertDbParam(euRestroeType type, string osVersion, string inFolder, string outFolder, string tempFolder, string inInfo)
        {
            m_Type = type;
            m_inFolder = inFolder;
            m_outFolder = outFolder;
            m_tempFolder = tempFolder;
            m_inInfo = inInfo;
            m_osVersion = osVersion;
        }

        /// <summary>
        /// This non-virtual GetType hides object.GetType, so a caller holding the object typed as
        /// object gets the runtime Type instead.
        /// </summary>
        public euRestroeType GetType()
        {
            return m_Type;
        }

        #region Members
        private euRestroeType m_Type; //数据类型，参见EnumScanType
        private string m_inFolder; //输入文件夹
        private string m_outFolder; //输出文件夹
        private string m_tempFolder; //临时文件夹
        private string m_inInfo; //输入文件信息
        private string m_outInfo;  //输出文件信息，目前会返回输出的数据库文件相对路径
        private string m_osVersion;
        #endregion
    };
}
