/*
 * Holds the shared look of the feedback UI, and its static constructor runs Init. Init loads
 * localized strings for the current culture into Application.Current.Resources and merges the
 * button and custom style dictionaries. It then overrides font size, title height and brushes from
 * the FeedbackSetting section of TSConfig.json in the application base directory. Later public
 * setters replace single application resources or the window corner, shadow and border values
 * exposed through internal properties. Each stage of Init catches and logs its own exceptions, so
 * a missing file or dictionary leaves the earlier values in place.
 */
using FeedbackCommon.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace FeedbackCommon.Helpers
{
    public class ResourceDictionaryHelper
    {
        #region Key
        /// <summary>
        /// Both LoadFromTSConfig and the public setters write these keys, so a later setter call
        /// overrides a value taken from TSConfig.json.
        /// </summary>
        const string ResourceKey_CheckBoxBrush = "FBCommon_CheckBoxAndAddImageColor";

        const string ResourceKey_ErrorBrush = "FBCommon_ErrorBrush";
        const string ResourceKey_MajorBrush = "FBCommon_MajorBrush";
        const string ResourceKey_TextForeground = "FBCommon_TextForeground";
        const string ResourceKey_TitleBackground = "FBCommon_TitleBackground";
        const string ResourceKey_TitleHeight = "FBCommon_TitleHeight";
        const string ResourceKey_LinkForeground = "FBCommon_LinkForeground";
        const string ResourceKey_FontSize = "FBCommon_FontSize";

        /// <summary>
        /// This is the top-level property of TSConfig.json whose object is deserialized into
        /// FBCustomData. If it is absent, config loading stops without changing any resource.
        /// </summary>
        const string FeedbackJsonKey = "FeedbackSetting";

        #endregion

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ResourceDictionaryHelper()
        {
            // Runs before the first use of any static member, so even reading ErrorImagePath or
            // calling InitLogger triggers resource and config loading.
            Init();
        }

        /// <summary>
        /// Set once Init has run; a step that failed is logged and not retried.
        /// </summary>
        static bool _isInit = false;

        #region 公开属性
        /// <summary>
        /// 错误显示图片路径
        /// </summary>
        public static string ErrorImagePath
        {
            get;
            set;
        } = "pack://application:,,,/FeedbackCommon;component/Resources/Images/OffNetWork.png";
        /// <summary>
        /// 成功显示图片路径
        /// </summary>
        public static string SuccessImagePath
        {
            get;
            set;
        } = "pack://application:,,,/FeedbackCommon;component/Resources/Images/Success.png";
        /// <summary>
        /// 窗口圆角
        /// </summary>
        internal static CornerRadius WindowCorner
        {
            // Defaults to a radius of 10 on every corner; only SetWindowCorner replaces it.
            get;
            private set;
        } = new CornerRadius(10);
        /// <summary>
        /// 窗口阴影
        /// </summary>
        internal static Effect WindowShadow
        {
            // Stays null unless SetWindowShadow supplies an effect.
            get;
            private set;
        } = null;
        /// <summary>
        /// 窗口边框
        /// </summary>
        internal static Brush WindowBorderBrush
        {
            get;
            private set;
        } = new SolidColorBrush(Color.FromRgb(238, 238, 238));
        /// <summary>
        /// 控件应用的主字体
        /// </summary>
        public static FontFamily FontFamily
        {
            // While this is null, SetFontFamilyForWindow leaves a window's font as it is.
            get;
            private set;
        } = null;
        #endregion

        #region 公开方法

        /// <summary>
        /// 设置存放日志的接口
        /// </summary>
        /// <param name="logger"> 日志</param>
        static public void InitLogger(TS.Base.ILogBase logger)
        {
            // Calling this first runs the static constructor, so Init's log messages reach
            // LogHelper before this logger is passed in.
            LogHelper.InitLogger(logger);
        }
        #endregion

        /// <summary>
        /// Set by InitLanguageResource. While it is null, GetCurrentLangugeFlag and
        /// GetCurrentCultureName both return "en".
        /// </summary>
        internal static CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// 初始化语言资源（优先级最高）
        /// </summary>
        /// <param name="culture"></param>
        internal static void InitLanguageResource(CultureInfo culture)
        {
            // CurrentCulture is assigned before loading. A failure such as a missing language
            // dictionary is logged and swallowed, but the culture helpers still report the new
            // culture.
            try
            {
                CurrentCulture = culture;
                WriteLog(string.Format("InitLanguageResource CultureInfo={0}", culture));

                LoadXamlLanguageResource();
            }
            catch (Exception ex)
            {
                WriteLog("InitLanguageResource exception:" + ex.Message + " ");
            }
        }

        static void LoadXamlLanguageResource()
        {
            var localLanguageXaml = new ResourceDictionary();
            // The file name comes from GetCurrentLangugeFlag: for example, zh-CN loads
            // Language/zhcn.xaml and fr-FR loads Language/fr.xaml. Assigning Source loads the
            // dictionary at once, so a missing file throws here.
            localLanguageXaml.Source = new Uri($"pack://application:,,,/FeedbackCommon;component/Language/{GetCurrentLangugeFlag()}.xaml");
            foreach (var item in localLanguageXaml)
            {
                try
                {
                    // Each value is copied as its ToString text, so every localized entry reaches
                    // the application as a string. An entry that throws, such as one with a null
                    // value, is skipped while the rest still load.
                    if (item is DictionaryEntry)
                    {
                        var entry = (DictionaryEntry)item;
                        var resKey = entry.Key.ToString();
                        var resValue = entry.Value.ToString();
                        // Adds the key when absent and overwrites it when present, so a second
                        // call with another culture replaces the earlier strings instead of
                        // failing on duplicate keys.
                        if (!Application.Current.Resources.Contains(resKey))
                        {
                            Application.Current.Resources.Add(resKey, resValue);
                        }
                        else
                        {
                            Application.Current.Resources[resKey] = resValue;
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        internal static string GetCurrentLangugeFlag()
        {
            if (CurrentCulture == null)
            {
                return "en";
            }

            string currentLanguageFlag = string.Empty;

            // Chinese is matched by the Windows three-letter name: a culture sharing zh-Hans's
            // name, such as zh-CN, maps to "zhcn", and one sharing zh-TW's name maps to "zhtw".
            // Other cultures use their two-letter ISO code, such as "de".
            var zhCnCulture = new CultureInfo("zh-Hans");
            var zhTwCulture = new CultureInfo("zh-TW");
            if (zhCnCulture.ThreeLetterWindowsLanguageName == CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                currentLanguageFlag = "zhcn";
            }
            else if (zhTwCulture.ThreeLetterWindowsLanguageName == CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                currentLanguageFlag = "zhtw";
            }
            else
            {
                currentLanguageFlag = CurrentCulture.TwoLetterISOLanguageName;
            }
            return currentLanguageFlag;
        }

        internal static string GetCurrentCultureName()
        {
            // Unlike the flag above, Chinese keeps its full name: zh-CN gives "zh-cn", de-DE gives
            // "de", and a null culture gives "en". All results are lowercased.
            string culture = "en";
            if (CurrentCulture != null)
            {
                if (CurrentCulture.TwoLetterISOLanguageName.Equals("zh", StringComparison.InvariantCultureIgnoreCase))
                {
                    culture = CurrentCulture.Name;
                }
                else
                {
                    culture = CurrentCulture.TwoLetterISOLanguageName;
                }
            }
            return culture.ToLower();
        }

        internal static bool IsArabel
        {
            get
            {
                // True only when the flag is the two-letter code "ar".
                return CurrentCulture != null && GetCurrentLangugeFlag() == "ar";
            }
        }

        internal static void Init()
        {
            // Makes a second call a no-op once a run has completed, such as an explicit call after
            // the static constructor already ran Init.
            if (_isInit)
            {
                return;
            }

            // Uses the thread's culture at first use. InitLanguageResource can be called again
            // later to switch the language strings.
            InitLanguageResource(CultureInfo.CurrentCulture);

            try
            {
                // Later merged dictionaries win key lookups, so a key defined in both files
                // resolves to Custom.xaml.
                List<string> resFileNameList = new List<string>()
                {
                    "ButtonStyle.xaml",
                    "Custom.xaml"
                };

                foreach (var resFileName in resFileNameList)
                {
                    Uri uri = new Uri("pack://application:,,,/FeedbackCommon;component/Resources/" + resFileName, UriKind.RelativeOrAbsolute);
                    // If a file fails to load, the exception leaves the loop, so files after it
                    // are not merged, while the language strings already loaded stay.
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("InitResourceAssets exception:" + ex.Message + " ");
            }

            // A missing or unreadable settings file is logged and the default theme values stay, so
            // the exception never leaves the static constructor.
            try
            {
                LoadFromTSConfig();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("LoadFromTSConfig exception:" + ex.Message + " ");
            }

            _isInit = true;
        }

        static void LoadFromTSConfig()
        {
            // Resolved against the application base directory, not the current working directory.
            string jsonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TSConfig.json");
            if (!File.Exists(jsonPath))
            {
                // Init catches and logs this throw.
                throw new Exception("TSConfig.json 配置文件不存在");
            }

            FBCustomData fbSetting = null;

            using (StreamReader sr = new StreamReader(jsonPath))
            using (JsonTextReader jsonReader = new JsonTextReader(sr))
            {
                JObject jsonCode = (JObject)JToken.ReadFrom(jsonReader);
                // If the root is not a JSON object, the cast above throws and Init logs it. A root
                // without FeedbackSetting leaves every resource unchanged.
                if (jsonCode == null || !jsonCode.ContainsKey(FeedbackJsonKey))
                {
                    return;
                }
                // With NullValueHandling.Ignore, properties given as null in the JSON keep
                // FBCustomData's own defaults.
                fbSetting = JsonConvert.DeserializeObject<FBCustomData>(jsonCode[FeedbackJsonKey].ToString(), new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }

            if (fbSetting == null)
            {
                return;
            }
            // Sizes at or below 0.1, including 0, count as unset and keep the current resource
            // value.
            if (fbSetting.TextFontSize > 0.1)
            {
                SetResource(ResourceKey_FontSize, fbSetting.TextFontSize);
            }
            if (fbSetting.TitleHeight > 0.1)
            {
                SetResource(ResourceKey_TitleHeight, fbSetting.TitleHeight);
            }

            // Colors are parsed with BrushConverter, which accepts names like "Red" or hex like
            // "#FF3366". An empty string is skipped. A bad string is logged and leaves only that
            // key alone, while the remaining colors still apply.
            Action<string, string> actionUpdateBrush = (key, strColor) =>
            {
                if (string.IsNullOrEmpty(strColor))
                {
                    return;
                }
                try
                {
                    BrushConverter brushConverter = new BrushConverter();
                    SetResource(key, brushConverter.ConvertFromString(strColor) as SolidColorBrush);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteExceptionLog($"actionUpdateBrush key:{key}, value:{strColor}", ex);
                }
            };

            actionUpdateBrush(ResourceKey_MajorBrush, fbSetting.ButtonBackColor);
            actionUpdateBrush(ResourceKey_TextForeground, fbSetting.TextForeColor);
            actionUpdateBrush(ResourceKey_TitleBackground, fbSetting.TitleBackColor);
            actionUpdateBrush(ResourceKey_LinkForeground, fbSetting.LinkForeColor);
            actionUpdateBrush(ResourceKey_CheckBoxBrush, fbSetting.CheckBoxAndAddImageColor);
            actionUpdateBrush(ResourceKey_ErrorBrush, fbSetting.ErrorBrushColor);
        }

        static void SetResource(string resourceKey,object resourceValue)
        {
            // A null value is ignored, so a missing setting never erases an existing resource.
            // Assignment errors are swallowed.
            if (resourceValue == null)
            {
                return;
            }
            try
            {
                // The indexer adds the key when it is absent and replaces it otherwise.
                // DynamicResource references then pick up the new value.
                Application.Current.Resources[resourceKey] = resourceValue;
            }
            catch
            {
                return;
            }
        }

        internal static void WriteLog(string log)
        {
            LogHelper.WriteLog("Feedback CommonStyleHelper Log:" + log);
        }

        /// <summary>
        /// Unlike SetResource, this removes and re-adds the key between BeginInit and EndInit,
        /// stores null as given, and lets exceptions reach the caller.
        /// </summary>
        static void ChangeResource(string resourceName, object resourceValue)
        {
            ResourceDictionary resourceDictionary = Application.Current.Resources;
            resourceDictionary.BeginInit();
            if (resourceDictionary.Contains(resourceName))
            {
                resourceDictionary.Remove(resourceName);
            }
            resourceDictionary[resourceName] = resourceValue;
            resourceDictionary.EndInit();
        }



        /// <summary>
        /// Each setter like this one overrides one application-wide resource. It also wins over
        /// TSConfig.json, because the static constructor applies the config before the setter body
        /// first runs.
        /// </summary>
        public static void SetCheckBoxAndAddImageColor(Brush value)
        {
            ChangeResource(ResourceKey_CheckBoxBrush, value);
        }
        public static void SetRegisterButtonStyle(Style value)
        {
            // The three style setters use literal keys. A resource set at the application level
            // shadows a Style that a merged dictionary holds under the same key.
            ChangeResource("CommonFB_NormalButtonStyle", value);
        }
        public static void SetBorderButtonStyle(Style value)
        {
            ChangeResource("CommonFB_HollowButtonStyle", value);
        }
        public static void SetMsgBoxStyle(Style value)
        {
            ChangeResource("CommonFB_MsgBoxStyle", value);
        }
        public static void SetErrorBrush(Brush value)
        {
            ChangeResource(ResourceKey_ErrorBrush, value);
        }
        public static void SetFocusBorderBrush(Brush value)
        {
            ChangeResource(ResourceKey_MajorBrush, value);
        }
        public static void SetLinkBrush(Brush value)
        {
            ChangeResource(ResourceKey_LinkForeground, value);
        }
        public static void SetTextBrush(Brush value)
        {
            ChangeResource(ResourceKey_TextForeground, value);
        }
        public static void SetTitleBackgroundBrush(Brush value)
        {
            ChangeResource(ResourceKey_TitleBackground, value);
        }
        public static void SetFontSize(double value)
        {
            ChangeResource(ResourceKey_FontSize, value);
        }
        public static void SetTitleHeight(double value)
        {
            ChangeResource(ResourceKey_TitleHeight, value);
        }

        /// <summary>
        /// These three setters only change static properties and leave application resources
        /// untouched, so they affect code that reads the properties afterwards.
        /// </summary>
        public static void SetWindowCorner(CornerRadius corner)
        {
            WindowCorner = corner;
        }

        public static void SetWindowShadow(Effect effect)
        {
            WindowShadow = effect;
        }

        public static void SetWindowBorderBrush(Brush brush)
        {
            WindowBorderBrush = brush;
        }

        internal static void SetFontFamilyForWindow(Window win)
        {
            if (FontFamily != null)
            {
                win.FontFamily = FontFamily;
            }
        }
    }
}
