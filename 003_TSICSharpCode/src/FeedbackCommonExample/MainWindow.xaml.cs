using System.Globalization;
using System.Windows;
using FeedbackCommon.Helpers;

namespace FeedbackCommonExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            // The info text is appended to the mail content as "/INFO:...".
            FeedBackHelper.ShowFeedBackWin(new CultureInfo("en-US"), "FeedbackCommonExample 1.0", this);
        }
    }
}
