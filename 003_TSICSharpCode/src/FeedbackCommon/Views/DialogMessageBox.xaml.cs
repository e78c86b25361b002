/*
 * Code-behind of the status dialog: it applies the shared font, corner, border brush and shadow
 * from ResourceDictionaryHelper, closes on its button, and is dragged by its title bar.
 */
using System.Windows;
using System.Windows.Input;
using FeedbackCommon.Helpers;

namespace FeedbackCommon.Views
{
    /// <summary>
    /// Status dialog of a submit: shows Sending, then SendSuccess or SendFail.
    /// </summary>
    public partial class DialogMessageBox : Window
    {
        public DialogMessageBox()
        {
            InitializeComponent();
            ResourceDictionaryHelper.SetFontFamilyForWindow(this);
            RootBorder.CornerRadius = ResourceDictionaryHelper.WindowCorner;
            RootBorder.BorderBrush = ResourceDictionaryHelper.WindowBorderBrush;
            RootBorder.Effect = ResourceDictionaryHelper.WindowShadow;
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TitleBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button isn't down, for example on a right
                // click, so the exception is swallowed.
                this.DragMove();
            }
            catch { }
        }
    }
}
