using System.Windows;

namespace WPFAssets.Helpers
{
    /// <summary>
    /// Looks up the application's resources (Assets.xaml once merged).
    /// </summary>
    public static class WinHelper
    {
        // null when the key is not found.
        public static object GetResource(string key)
        {
            return Application.Current.TryFindResource(key);
        }

        public static string GetResourceStr(string key)
        {
            return GetResource(key) as string;
        }
    }
}
