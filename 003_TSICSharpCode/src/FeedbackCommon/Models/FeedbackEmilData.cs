/*
 * Carries one submission to SendMailFunc; only this assembly can set its values.
 */
namespace FeedbackCommon.Models
{
    public class FeedbackEmilData
    {
        public string UserEmailAddress { get; internal set; }
        public string MailContent { get; internal set; }
        public string AttachmentPath { get; internal set; }
    }
}
