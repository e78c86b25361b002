/*
 * Helpers for the updater window. They read the product name from ts_config.json once and cache
 * it, and map a LanguageType to two kinds of language code. They also set a font list on windows
 * and log through LogHelper.Logger, which does nothing when no logger is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

using Newtonsoft.Json;
using UpdateCom.EnumAndTemplateSelector;
using UpdateShared.Model;

namespace UpdateCom.Helpers
{
    /// <summary>
    /// 更新窗口的帮助方法
    /// </summary>
    internal static class UpdaterHelper
    {
        private static string _productName;

        // common.product_name of ts_config.json beside the program; "" when it can't be read.
        internal static string ProductName
        {
            get
            {
                // null means not read yet. After the first read, even a failed one, the cached
                // value (possibly "") is returned without touching the file again.
                if (_productName == null)
                {
                    try
                    {
                        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ts_config.json"));
                        // A null product_name is stored as "" so that it too counts as read.
                        _productName = JsonConvert.DeserializeObject<TSConfigSetting>(json).Common.product_name ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Logger?.Error("read ts_config.json failed.", ex);
                        _productName = string.Empty;
                    }
                }
                return _productName;
            }
        }

        // 界面语言标识
        internal static string GetLangugeFlag(LanguageType type)
        {
            // English and any value outside these cases give "en".
            switch (type)
            {
                case LanguageType.German: return "de";
                case LanguageType.French: return "fr";
                case LanguageType.Spanish: return "es";
                case LanguageType.Japanese: return "ja";
                case LanguageType.Arabic: return "ar";
                default: return "en";
            }
        }

        // 发给更新服务器的语言标识
        internal static string GetUpdaterLanguageFlag(LanguageType type)
        {
            // The same cases as GetLangugeFlag, but with full culture names: Japanese gives
            // "ja-JP", and any other value falls back to "en-US".
            switch (type)
            {
                case LanguageType.German: return "de-DE";
                case LanguageType.French: return "fr-FR";
                case LanguageType.Spanish: return "es-ES";
                case LanguageType.Japanese: return "ja-JP";
                case LanguageType.Arabic: return "ar-SA";
                default: return "en-US";
            }
        }

        // WPF falls back along the list for characters the first font lacks.
        internal static void SetFontFamilyForWindow(Window window)
        {
            window.FontFamily = new FontFamily("Segoe UI, Yu Gothic UI, Tahoma");
        }

        internal static void WriteLog(string message)
        {
            // The message goes in as the argument of "{0}", so braces inside it are never read as
            // format items.
            LogHelper.Logger?.Info("{0}", message);
        }
    }
}
