/*
 * Forwards feedback messages to an ILogBase set by InitLogger; until one is set, or after it is
 * set to null, every write does nothing. Each writer catches and ignores exceptions from the
 * logger. The error and exception writers drop a message that matches the previous one if it
 * arrives within a minute, using static last-message and last-time fields shared by all callers.
 */
using System;
using TS.Base;

namespace FeedbackCommon.Helpers
{
    class LogHelper
    {
        static ILogBase _logger = null;


        public static void InitLogger(ILogBase logger)
        {
            _logger = logger;
        }


        public static void WriteLog(string format, params object[] paras)
        {
            try
            {
                // Writes at Info level, unlike the Debug level of the other WriteLog overloads.
                _logger?.Info(format, paras);
            }
            catch (Exception e)
            {
              //ignore
            }
        }


        public static void WriteLog(string logMsg)
        {
            try
            {
                _logger?.Log(logMsg, LogLevel.Debug);
            }
            catch (Exception e)
            {
                //ignore
            }
        }


        static string _lastError=string.Empty;
        static DateTime _lastErrorTime = DateTime.Now;
        public static void WriteErrorLog(string format, params object[] paras)
        {
            // Only the format string is compared, so the same format with other arguments is also
            // dropped; with a first error at 0:00, a repeat at 0:30 is dropped and a repeat at
            // 1:05 is written and restarts the minute.
            if (_lastError == format)
            {
                if (DateTime.Now < _lastErrorTime.AddMinutes(1))
                {
                    return;
                }
            }

            _lastError = format;
            _lastErrorTime = DateTime.Now;

            // Errors go through WriteLog, so they are written at Info level with a prefix.
            WriteLog("FeedbackCommon Error:" + format, paras);
        }


        static string _lastException = string.Empty;
        static DateTime lastExceptionTime = DateTime.Now;
        public static void WriteExceptionLog(string format, Exception exception)
        {
            try
            {
             
                // Keyed on the exception message, not on format, so two call sites raising the
                // same message within a minute produce one entry.
                string exMsg = exception.Message;

                if (_lastException == exMsg)
                {
                    if (DateTime.Now < lastExceptionTime.AddMinutes(1))
                    {
                        return;
                    }
                }

                _lastException = exMsg;
                lastExceptionTime = DateTime.Now;

                _logger?.Error("FeedbackCommon Exception:" + format, exception);
            }
            catch (Exception e)
            {
                //ignore
            }
        }

        public static void WriteLog(object obj)
        {
            try
            {
                _logger?.Log(obj, LogLevel.Debug);
            }
            catch
            {
            }




        }

    }
}
