/*
 * Code-behind for the feedback window: the constructor applies shared font, corner radius, border
 * brush and shadow settings to the root border, the title bar drags the window, and the close
 * button closes it. On load, the window clears its own merged resource dictionaries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FeedbackCommon.Helpers;


namespace FeedbackCommon.Views
{
    /// <summary>
    /// FeedBackView.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackView : Window
    {
        public FeedBackView()
        {
            InitializeComponent();
            ResourceDictionaryHelper.SetFontFamilyForWindow(this);
            RootBorder.CornerRadius = ResourceDictionaryHelper.WindowCorner;
            RootBorder.BorderBrush = ResourceDictionaryHelper.WindowBorderBrush;
            RootBorder.Effect = ResourceDictionaryHelper.WindowShadow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Resources?.MergedDictionaries?.Clear();
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TitleBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so presses of other
                // buttons end in the empty catch.
                this.DragMove();
            }
            catch { }
        }
    }



}
