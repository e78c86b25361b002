/*
 * Lazily created singleton that runs one database conversion request chosen by its restore type.
 * For the SMS type, it gets a TSRestoreParams pointer from param.CreateTSParam, passes it to
 * Module1.RestoreSms and then hands it back to DestoryTSParam. Every other type returns 0.
 * StopConvertDb asks Module1 to stop a running restore.
 */
using DataRecoveryApi;

namespace DataRecoveryApi
{
    public class ConvertDbApi
    {
        #region CreateInterface
        public void Uninit()
        {

        }

        public unsafe int StartConvertDb(ConvertDbParam param)
        {
            int result = 0;
            // param.GetType() is ConvertDbParam's own method returning the stored euRestroeType,
            // not object.GetType.
            switch (param.GetType())
            {
                case euRestroeType.eu_RestroeSMS:
                    {
                        TSRestoreParams* wp7RestoreInfo = param.CreateTSParam();
                        result = Module1.RestoreSms(wp7RestoreInfo);
                        // The pointer goes back to param only after the native call returns, so it
                        // is not used after this line.
                        param.DestoryTSParam(wp7RestoreInfo);
                    }
                    break;
                // Any type other than SMS skips the native call and leaves result at 0.
                default:
                    break;
            }
            // The native result of the SMS restore, as the private RestoreSms returns it.
            return result;
        }

        public void StopConvertDb()
        {
            Module1.StopRestoreData();
        }

        /// <summary>
        /// 当前类的句柄
        /// </summary>
        public static ConvertDbApi Instance()
        {       
            if (null == s_instance)
            {
                lock (s_objLock)
                {
                    // Checked again under the lock so that two threads passing the first check
                    // still create only one instance.
                    if (null == s_instance)
                    {
                        s_instance = new ConvertDbApi();
                    }
                }
            }
            return s_instance;
        }

        private ConvertDbApi()
        {
            m_bInited = false;
        }
        #endregion

        #region Members
        private static ConvertDbApi s_instance;
        private bool m_bInited;
        private static object s_objLock = new object();
        #endregion

        #region Methods
        unsafe int RestoreSms(ConvertDbParam param)
        {
            TSRestoreParams* wp7RestoreInfo = param.CreateTSParam();
            int result = Module1.RestoreSms(wp7RestoreInfo);
            param.DestoryTSParam(wp7RestoreInfo);
            return result;
        }
        #endregion
    };
}
