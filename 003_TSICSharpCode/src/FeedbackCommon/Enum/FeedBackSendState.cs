namespace FeedbackCommon.Enum
{
    /// <summary>
    /// Send progress of a feedback message; Sending comes first and then one of the two outcomes.
    /// </summary>
    internal enum FeedBackSendState
    {
        /// <summary>
        /// 发送中
        /// </summary>
        Sending,
        /// <summary>
        /// 发送成功
        /// </summary>
        SendSuccess,
        /// <summary>
        /// 发送失败
        /// </summary>
        SendFail
    }
}
