using TS.Base;

namespace UpdateCom.Helpers
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public class LogHelper
    {

        /// <summary>
        /// 静态Logger对象
        /// </summary>
        internal static ILogBase Logger { get; private set; }


        /// <summary>
        /// 初始化Logger静态对象
        /// </summary>
        /// <param name="logger"></param>
        public static void InitLogger(ILogBase logger)
        {
            // Logger stays null until this runs, so callers must use ?. when logging.
            LogHelper.Logger = logger;
        }
    }
}
