using System;

namespace TS.Base
{
    /// <summary>
    /// Levels a host's logger writes at.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        ERROR,
    }

    /// <summary>
    /// The logger a host program hands to its libraries (FeedbackCommon, UpdateCom).
    /// </summary>
    public interface ILogBase
    {
        void Log(object message, LogLevel level);

        void Info(string format, params object[] args);

        void Error(string message, Exception exception);
    }
}
