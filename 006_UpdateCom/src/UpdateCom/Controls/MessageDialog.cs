/*
 * Builds a modal dialog in code, sizes it to its text, centres it on its owner, and returns which
 * button closed it. Each button's handler records its result and closes the window. The result
 * stays None when the window is closed any other way.
 */
using System.Windows;
using System.Windows.Controls;

namespace UpdateCom.Controls
{
    public enum ExMessageBoxImage
    {
        None,
        Information,
        Question,
        Warning,
        Error,
    }

    // Which of the two buttons show.
    public enum ExMessageBoxButton
    {
        Left,
        Right,
        Both,
    }

    // None when the dialog is closed without a button.
    public enum ExMessageBoxResult
    {
        None,
        Left,
        Right,
    }

    /// <summary>
    /// A plain modal message box with up to two buttons whose texts the caller gives. It shows no
    /// icon: the image only names the kind of message.
    /// </summary>
    public static class MessageDialog
    {
        public static ExMessageBoxResult Show(Window owner, string title, string message, ExMessageBoxImage image,
            ExMessageBoxButton button, string leftText, string rightText)
        {
            ExMessageBoxResult result = ExMessageBoxResult.None;
            // owner must not be null. Its FlowDirection and FontFamily are copied so the dialog
            // follows right-to-left layouts and uses the owner's font.
            Window dialog = new Window
            {
                Owner = owner,
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                FlowDirection = owner.FlowDirection,
                FontFamily = owner.FontFamily,
            };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // Left and Both show the left button, and Right and Both show the right one; for
            // example, Right shows only the button with rightText.
            if (ExMessageBoxButton.Right != button)
            {
                // The lambdas capture result and dialog, so a click sets the local value that Show
                // returns once ShowDialog ends.
                buttons.Children.Add(MakeButton(leftText, () => { result = ExMessageBoxResult.Left; dialog.Close(); }));
            }
            if (ExMessageBoxButton.Left != button)
            {
                buttons.Children.Add(MakeButton(rightText, () => { result = ExMessageBoxResult.Right; dialog.Close(); }));
            }

            StackPanel root = new StackPanel { Margin = new Thickness(20), MaxWidth = 400 };
            root.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            root.Children.Add(buttons);
            dialog.Content = root;

            // Blocks until the dialog closes.
            dialog.ShowDialog();
            return result;
        }

        private static Button MakeButton(string text, System.Action click)
        {
            // A left margin of 10 keeps a gap before each button in the right-aligned row.
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(10, 0, 0, 0) };
            button.Click += (sender, e) => click();
            return button;
        }
    }
}
