/*
 * Lazily created singleton front over Module1's scanning functions. Callers add scan types, signal
 * that file input is finished, and can stop a scan, which also clears the shared ScanCallback.
 * Uninit releases the module's package data. LogFolder and TmpFolder are public fields held on the
 * single instance.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace DataRecoveryApi
{
    public class DataRecoveryApi
    {
        ///<summary>
        ///日志路径
        ///</summary>
        public string LogFolder;
        /// <summary>
        /// 临时目录
        /// </summary>
        public string TmpFolder;
       
        ///<summary>
        ///卸载
        ///</summary>
        public void Uninit()
        {
            Module1.UninitPackageData();
        }

        /// <summary>
        /// 停止扫描
        /// </summary>
        /// <returns></returns>
        public int StopScan()
        {
            // The module's stop result is captured before the callback is cleared and is returned
            // unchanged.
            int result = Module1.StopPackage();

            //The session ended without completing.
            //清除这个回调，因为当收到这个消息时，很可能处于线程资源锁定状态
            //DataRecoveryWinPhone::TSDataRecoveryWP::_SetB assert (ptd) from 0 to 1
            //没有赋值成功，又在下列函数中清除callback
            //DataRecoveryWinPhone::TSDataRecoveryWP::DeleteEventListener [Line 80]
            //返回的数据存储包是有机会返回空的，需要做好判断
            Instance().ScanCallback = null;

            return result;
        }

        public int AddScanType(TS.Foundation.Enums.EnumScanType third_type)
        {
            // Returns Module1's status for the added type as is.
            return Module1.AddTypeNeedScan(third_type);
        }

        public void AddFileFinish()
        {
            Module1.AddPackageFileFinish();
        }

        /// <summary>
        /// Shared through the singleton, and StopScan sets it to null, so any caller invoking it
        /// after a stop must check for null first.
        /// </summary>
        public StartScanCallBack ScanCallback;

        /// <summary>
        /// 当前类的句柄
        /// </summary>
        public static DataRecoveryApi Instance()
        {
            if (_instance == null)
            {
                lock (_objLock)
                {
                    // Second check under the lock keeps concurrent first calls from creating two
                    // instances.
                    if (_instance == null)
                    {
                        _instance = new DataRecoveryApi();
                    }
                }
            }
            return _instance;
        }

        private DataRecoveryApi()
        {
        }

        private static DataRecoveryApi _instance = null;
        static object _objLock = new object();
    }
}
