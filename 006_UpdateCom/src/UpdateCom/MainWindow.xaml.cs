/*
 * Shows the update dialog and drives it through the update states reported by the
 * AutoUpdateManager singleton. GetInstance closes any earlier dialog and creates a fresh one,
 * which binds to itself as DataContext. On Loaded it subscribes to the manager's check and
 * download events and either starts a check or goes straight to showing the update details. Every
 * state change goes through the CurUpdateState setter, which swaps the control template and window
 * height on the UI thread. Button handlers set the next state and then call the matching manager
 * operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using UpdateCom.Controls;
using UpdateCom.EnumAndTemplateSelector;
using UpdateCom.Helpers;

using TSCommon;
using WPFAssets.Helpers;

namespace UpdateCom
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        // 窗口唯一对象
        internal static MainWindow GetInstance(LanguageType type, int pid)
        {
            // The lock keeps two callers from each closing and replacing the shared dialog at the
            // same time.
            lock (_objLock)
            {
                // Only one dialog is tracked, so an earlier one is closed before its reference is
                // dropped.
                if (dialogWin != null)
                {
                    dialogWin.Close();
                    dialogWin = null;
                }

                dialogWin = new MainWindow(type, pid);
                return dialogWin;
            }
        }

        #region MVVM imp
        /// <summary>
        /// Raised by the setters below, which are how the XAML bindings learn of new values,
        /// because the constructor sets DataContext to this window.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private string _whatsNew = "";

        // 关于该更新的描述
        public string WhatsNew
        {
            get { return _whatsNew; }
            set
            {
                _whatsNew = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WhatsNew"));
                }
            }
        }

        private string _versionInfo = "";

        // 版本号及发布时间
        public string VersionInfo
        {
            get { return _versionInfo; }
            set
            {
                _versionInfo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("VersionInfo"));
                }
            }
        }

        private string _windowTitle;

        // 窗口标题
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WindowTitle"));
                }
            }
        }

        private double _downloadProcessed;

        // 下载进度
        public double DownloadProcessed
        {
            get { return _downloadProcessed; }
            set
            {
                _downloadProcessed = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DownloadProcessed"));
                }
            }
        }

        private UpdateState _curUpdateState;

        // 当前更新流程中的状态
        public UpdateState CurUpdateState
        {
            get { return _curUpdateState; }
            set
            {
                // The field is set before the dispatcher call, so the getter already returns the
                // new state even on a non-UI thread.
                this._curUpdateState = value;

                // Invoke runs synchronously on the UI thread, so manager events raised on other
                // threads can set the state and still touch root_template and the window size.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    switch (_curUpdateState)
                    {
                        case UpdateState.Checking:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("CheckingTemplate");
                            break;
                        case UpdateState.CheckDone_HasNew:
                            // ShowUpdateinfos fills WhatsNew and VersionInfo before the info
                            // template is applied, so the new template binds to filled values.
                            ShowUpdateinfos();
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("UpdaterInfoTemplate");
                            break;
                        case UpdateState.CheckDone_Latest:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("ThisVersionIsLatestTemplate");
                            break;
                        case UpdateState.CheckDone_Fail:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("CheckErrorTemplate");
                            break;
                        case UpdateState.Downloading:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("DownloadingTemplate");
                            break;
                        case UpdateState.DownloadDone_Fail:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("DownloadFailedTemplate");
                            break;
                        case UpdateState.DownloadDone_Success:
                            root_template.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("DownloadSuccessTemplate");
                            break;
                    }

                    // The info view is taller. For example, going from 160 to 420 pixels while
                    // moving Top up by 160 makes the window grow mostly upward. Each entry into
                    // CheckDone_HasNew moves it up another 160.
                    if (UpdateState.CheckDone_HasNew == _curUpdateState)
                    {
                        this.Height = 420;
                        Top = Top - 160;
                    }
                    else if (UpdateState.Downloading == _curUpdateState || UpdateState.DownloadDone_Success == _curUpdateState)
                    {
                        this.Height = 175;
                    }
                    else
                    {
                        this.Height = 160;
                    }
                });
            }
        }
        #endregion End MVVM imp

        #region private field
        // 窗口唯一对象
        private static MainWindow dialogWin = null;
        /// <summary>
        /// Guards dialogWin in GetInstance.
        /// </summary>
        private static readonly object _objLock = new object();

        private string lanFlag = string.Empty;
        private string winTitle = string.Empty;

        private LanguageType langType = LanguageType.English;
        #endregion End private field

        /// <summary>
        /// Sent as a string to CheckUpdate on every check and retry.
        /// </summary>
        private int pid;

        #region Constructor
        internal MainWindow(LanguageType type, int pid)
        {
            InitializeComponent();

            // Setting Topmost on and then off brings the new window to the front once without
            // keeping it above other windows.
            Topmost = true;
            Topmost = false;

            // Runs before anything that looks up shared resources, so those lookups can resolve.
            InitResourceDictionary();

            this.pid = pid;
            this.lanFlag = UpdaterHelper.GetLangugeFlag(type);
            this.langType = type;

            this.winTitle = UpdaterHelper.ProductName;
            this.WindowTitle = UpdaterHelper.ProductName;

            this.DataContext = this;

            // Arabic is the only language here that mirrors the layout right to left.
            if (LanguageType.Arabic == type)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            UpdaterHelper.SetFontFamilyForWindow(this);
        }
        #endregion End Constructor

        #region override
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Restores input on the owner window, which can't be hit-tested or focused while this
            // dialog is open.
            if (this.Owner != null)
            {
                this.Owner.IsHitTestVisible = true;
                this.Owner.Focusable = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the borderless dialog be dragged from any point, since DragMove requires the
            // left button to be down, as it is here.
            this.DragMove();
        }
        #endregion End override

        #region WPF Load Unload
        // 初始化全局资源
        private void InitResourceDictionary()
        {
            // Merges the shared asset dictionary into the application only once. Dictionaries with
            // a null Source (defined inline) are skipped by the check, so each new MainWindow
            // doesn't add a duplicate.
            if (!Application.Current.Resources.MergedDictionaries.Any(x => null != x.Source && x.Source.OriginalString.Contains("/WPFAssets;component/Assets.xaml")))
            {
                Application.Current.Resources.MergedDictionaries.Add(
                    new ResourceDictionary()
                    {
                        Source = new System.Uri("pack://application:,,,/WPFAssets;component/Assets.xaml")
                    }
                );
            }
        }

        /// <summary>
        /// Sets the field without going through the setter, so no template or size change happens
        /// yet. Called before the window loads, this makes Window_Loaded skip the check and show
        /// the update info.
        /// </summary>
        internal void SetCurrentUpdateState(UpdateState state)
        {
            _curUpdateState = state;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The manager is a shared singleton, so these handlers must be removed again in
            // Win_Unloaded. The removal works with new delegate instances because delegates with
            // the same target and method compare equal.
            AutoUpdateManager.Instance().CheckFinishedValidEvent += new CheckFinishedEventHandler(UpdateDialog_CheckFinishedValidEvent);
            AutoUpdateManager.Instance().DownloadBeginHandler += new DownloadBeginEventHandler(UpdateDialog_DownloadBeginHandler);
            AutoUpdateManager.Instance().DownloadProgressHandler += new DownloadProgressEventHandler(UpdateDialog_DownloadProgressHandler);
            AutoUpdateManager.Instance().DownloadFinishedHandler += new DownloadFinishedEventHandler(UpdateDialog_DownloadFinishedHandler);

            // With no state set beforehand, the dialog shows the checking view and starts a check.
            // Any preset state is treated as "an update is already known".
            if (UpdateState.Unkown == CurUpdateState)
            {
                CurUpdateState = UpdateState.Checking;

                AutoUpdateManager.Instance().CheckUpdate(this.pid.ToString(), UpdaterHelper.GetUpdaterLanguageFlag(langType));
            }
            else
            {
                CurUpdateState = UpdateState.CheckDone_HasNew;
            }

            UpdaterHelper.WriteLog($"Update window Loaded. UpdateState={CurUpdateState}");
        }


        private void Win_Unloaded(object sender, RoutedEventArgs e)
        {
            AutoUpdateManager.Instance().CheckFinishedValidEvent -= new CheckFinishedEventHandler(UpdateDialog_CheckFinishedValidEvent);
            AutoUpdateManager.Instance().DownloadBeginHandler -= new DownloadBeginEventHandler(UpdateDialog_DownloadBeginHandler);
            AutoUpdateManager.Instance().DownloadProgressHandler -= new DownloadProgressEventHandler(UpdateDialog_DownloadProgressHandler);
            AutoUpdateManager.Instance().DownloadFinishedHandler -= new DownloadFinishedEventHandler(UpdateDialog_DownloadFinishedHandler);
        }

        void UpdateDialog_DownloadFinishedHandler(object sender, DownloadFinishedEventArgs args)
        {
            UpdaterHelper.WriteLog($"Download Finished. ErrorCode={args.ErrorCode}");

            // ErrorCode 0 means success. Progress is forced to 100 so the bar is full even if the
            // last progress event reported less.
            if (0 == args.ErrorCode)
            {
                CurUpdateState = UpdateState.DownloadDone_Success;
                DownloadProcessed = 100;
            }
            else
            {
                CurUpdateState = UpdateState.DownloadDone_Fail;
            }
        }

        void UpdateDialog_DownloadProgressHandler(object sender, DownloadProgressEventArgs args)
        {
            // Skips reports with an unknown total, which would divide by zero. For example, 512 of
            // 2048 bytes gives 512 × 100.0 / 2048 = 25.0. The 100.0 makes the arithmetic floating
            // point.
            if (0 != args.TotalSize)
            {
                DownloadProcessed = args.DownloadSize * 100.0 / args.TotalSize;
            }
        }

        void UpdateDialog_DownloadBeginHandler(object sender, EventArgs args)
        {
        }

        void UpdateDialog_CheckFinishedValidEvent(object sender, CheckFinishedEventArgs args)
        {
            // A check with ErrorCode 0 can still find nothing newer, so IsCanUpdate decides
            // between the two success views.
            if (0 == args.ErrorCode)
            {
                if (AutoUpdateManager.Instance().IsCanUpdate())
                {
                    CurUpdateState = UpdateState.CheckDone_HasNew;
                }
                else
                {
                    CurUpdateState = UpdateState.CheckDone_Latest;
                }
            }
            else
            {
                CurUpdateState = UpdateState.CheckDone_Fail;
            }
            UpdaterHelper.WriteLog($"Chedk Finished. ErrorCode={args.ErrorCode},CurUpdateState={CurUpdateState}");
        }
        #endregion End WPF Load Unload

        #region 响应控件按键消息
        private void ButtonQuit_Click(object sender, RoutedEventArgs e)
        {
            // Closing during a download needs confirmation. Only the left (yes) button cancels the
            // download and closes the window. Any other answer keeps both running.
            if (UpdateState.Downloading == CurUpdateState)
            {
                string flag = WinHelper.GetResource("UpdateCom_update_download_confirm_stop") as string;
                string yes = WinHelper.GetResource("UpdateCom_update_btn_yes") as string;
                string no = WinHelper.GetResource("UpdateCom_update_btn_no") as string;

                if (ExMessageBoxResult.Left == MessageDialog.Show(this, this.winTitle, flag, ExMessageBoxImage.Question, ExMessageBoxButton.Both, yes, no))
                {
                    AutoUpdateManager.Instance().Cancel();

                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        private void ButtonRetry_Click(object sender, RoutedEventArgs e)
        {
            // The state is set before the call, so the downloading view is shown before any
            // progress event arrives.
            CurUpdateState = UpdateState.Downloading;
            AutoUpdateManager.Instance().ReDownload();
        }

        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            CurUpdateState = UpdateState.Downloading;
            AutoUpdateManager.Instance().Download();
        }

        /// <summary>
        /// Reads the manager's update info dictionary by exact key names. A missing key leaves that
        /// part of the display unchanged.
        /// </summary>
        private void ShowUpdateinfos()
        {
            Dictionary<string, string> updateInfos = AutoUpdateManager.Instance().GetUpdateInfo();
            if (updateInfos.ContainsKey("What's News"))
            {
                // The three assignments each raise PropertyChanged. The final text is the
                // localized heading, a newline, then the notes.
                WhatsNew = WinHelper.GetResourceStr("UpdateCom_update_whatisnew_text");
                WhatsNew += "\n";
                WhatsNew += updateInfos["What's News"];
            }

            string version = string.Empty;
            string releaseDateStr = string.Empty;
            if (updateInfos.ContainsKey("Version"))
            {
                version = updateInfos["Version"];
            }

            if (updateInfos.ContainsKey("Release Date"))
            {
                // Starts at the current time. If both parses below fail, that time is what gets
                // shown, so releaseDateStr is never empty once the key exists.
                DateTime releaseDate = DateTime.Now;
                try
                {
                    releaseDate = Convert.ToDateTime(updateInfos["Release Date"]);
                }
                catch
                {
                    // This fallback takes the text after the first comma, which drops a leading
                    // weekday, and parses it with a fixed "d MMM yyyy HH:mm:ss GMT" pattern in the
                    // invariant culture. Text without a comma makes the Split index throw, which
                    // is caught and logged here.
                    try
                    {
                        releaseDate = DateTime.ParseExact(updateInfos["Release Date"].Split(',')[1].Trim(), "d MMM yyyy HH:mm:ss GMT", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        // The null-conditional call means nothing is logged unless
                        // LogHelper.InitLogger has been called.
                        LogHelper.Logger?.Log("conveter release date exception." + ex.Message, TS.Base.LogLevel.ERROR);
                    }
                }
                // ToString with no format uses the current culture's date format.
                releaseDateStr = releaseDate.ToString();
            }

            // The version line is shown only when both a version and a date string exist.
            // Otherwise VersionInfo keeps its previous value.
            if (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(releaseDateStr))
            {
                VersionInfo = WinHelper.GetResourceStr("UpdateCom_update_new_version") + " " + version + " | " + WinHelper.GetResourceStr("UpdateCom_update_release_date") + " " + releaseDateStr;
            }
        }

        private void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdaterHelper.WriteLog("ButtonInstall Clicked.");
            // Installation and relaunch are left to the manager. The window's state is not changed
            // here.
            AutoUpdateManager.Instance().InstallAndRelaunch();
        }

        private void ButtonRetryCheck_Click(object sender, RoutedEventArgs e)
        {
            // Retries the check with the same process id and language flag as the first check in
            // Window_Loaded.
            CurUpdateState = UpdateState.Checking;
            AutoUpdateManager.Instance().CheckUpdate(this.pid.ToString(), UpdaterHelper.GetUpdaterLanguageFlag(langType));
        }
        #endregion End 响应控件按键消息
    }
}
