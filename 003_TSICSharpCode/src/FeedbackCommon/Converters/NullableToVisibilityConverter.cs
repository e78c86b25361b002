/*
 * Converts a binding value into a Visibility. A false bool, null, or a value whose ToString is
 * empty counts as empty, and anything else counts as filled. The converter parameter picks which
 * of the two states is shown, and whether hiding collapses the element or keeps its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FeedbackCommon.Converters
{
    /// <summary>
    /// 将 Null 或者 空字符串（含有空字符的字符串）转为 Visibility
    /// </summary>
    public class NullableToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strValue = string.Empty;
            // A false bool is handled like null. Under the default parameter, true shows the
            // element (its text "True" is non-empty) and false hides it.
            if ((value is bool) && (!(bool)value))
            {
                strValue = string.Empty;
            }
            else if (value != null)
            {
                strValue = value.ToString();
            }
            Visibility visibility = Visibility.Visible;
            // A missing or unknown parameter falls to default, where empty collapses. "Inverse"
            // collapses a filled value. The Hidden variants return Hidden, so the element keeps
            // its layout slot.
            switch (parameter as string)
            {
                case "Inverse":
                    visibility = !string.IsNullOrEmpty(strValue) ? Visibility.Collapsed : Visibility.Visible;
                    break;
                case "Hidden":
                    visibility = string.IsNullOrEmpty(strValue) ? Visibility.Hidden : Visibility.Visible;
                    break;
                case "InverseAndHidden":
                case "HiddenAndInverse":
                    visibility = !string.IsNullOrEmpty(strValue) ? Visibility.Hidden : Visibility.Visible;
                    break;
                default:
                    visibility = string.IsNullOrEmpty(strValue) ? Visibility.Collapsed : Visibility.Visible;
                    break;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                           System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
