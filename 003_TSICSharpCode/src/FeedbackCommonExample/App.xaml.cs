using System;
using System.IO;
using System.Windows;
using FeedbackCommon.Helpers;

namespace FeedbackCommonExample
{
    /// <summary>
    /// Example host: gives FeedbackCommon its log folder and the function that sends the feedback.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The folder holding the host's logs; the library zips its *.log files into attachement.zip there.
            CommonAction.CompressLog = () =>
            {
                string logDir = Path.Combine(AppContext.BaseDirectory, "Logs");
                Directory.CreateDirectory(logDir);
                File.AppendAllText(Path.Combine(logDir, "example.log"), $"{DateTime.Now:O} feedback submitted{Environment.NewLine}");
                return logDir;
            };

            // A real host mails the data; this example keeps it in an Outbox folder and reports success.
            CommonAction.SendMailFunc = data =>
            {
                string outbox = Path.Combine(AppContext.BaseDirectory, "Outbox");
                Directory.CreateDirectory(outbox);
                File.WriteAllText(Path.Combine(outbox, "feedback.txt"),
                    $"From: {data.UserEmailAddress}{Environment.NewLine}{data.MailContent}{Environment.NewLine}");
                if (data.AttachmentPath != null)
                {
                    File.Copy(data.AttachmentPath, Path.Combine(outbox, Path.GetFileName(data.AttachmentPath)), true);
                }
                return true;
            };

            CommonAction.SupportAction += () => MessageBox.Show("Product support was asked for.");
            CommonAction.OrderFAQAction += () => MessageBox.Show("The order FAQ was asked for.");
        }
    }
}
