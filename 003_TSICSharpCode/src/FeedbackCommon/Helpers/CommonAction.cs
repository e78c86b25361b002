/*
 * Holds the static hooks a host application fills in so the feedback window can compress logs,
 * send the mail and open support or order pages. The internal On methods raise the three events
 * through TryInvoke, which catches anything a handler throws and logs it, so a failing handler
 * does not escape into the command that called it.
 */
using FeedbackCommon.Models;
using System;

namespace FeedbackCommon.Helpers
{
    /// <summary>
    /// 给出可调用方法
    /// </summary>
    public class CommonAction
    {
        /// <summary>
        /// Must be set before FeedBackHelper.ShowFeedBackWin, which throws otherwise; the submit
        /// task calls it to get the folder whose log files are staged and zipped.
        /// </summary>
        public static Func<string> CompressLog;
        /// <summary>
        /// Checked by the submit command, which throws when it is null; its bool result alone
        /// decides whether the progress dialog shows success or failure.
        /// </summary>
        public static Func<FeedbackEmilData,bool> SendMailFunc;

        public static event Action CustomerCenterAction;

        /// <summary>
        /// 联系产品支持
        /// </summary>
        public static event Action SupportAction;

        /// <summary>
        /// 订单FAQ
        /// </summary>
        public static event Action OrderFAQAction;

        /// <summary>
        /// An event with no subscribers is handled by the null-conditional call inside each wrapped
        /// lambda, so p itself is never null here.
        /// </summary>
        private static void TryInvoke(Action p)
        {
            try
            {
                p.Invoke();
            }
            catch (Exception ex)
            {
                // p is the lambda built by the On methods, so the logged name is that lambda's
                // method name, not the handler's.
                var name = p.Method.Name;
                LogHelper.WriteExceptionLog("TryInvoke " + name + " Exception.", ex);
            }
        }
        internal static void OnContactUs()
        {
            TryInvoke(() => CustomerCenterAction?.Invoke());
        }

        internal static void OnSupport()
        {
            TryInvoke(() => SupportAction?.Invoke());
        }

        internal static void OnOrderProblem()
        {
            TryInvoke(() => OrderFAQAction?.Invoke());
        }

     
    }
}
