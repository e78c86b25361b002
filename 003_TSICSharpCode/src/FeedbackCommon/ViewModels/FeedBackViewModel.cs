/*
 * Drives the feedback form: it holds the two answers, the email address, up to two chosen images
 * and the upload-log choice, and checks them when submit runs. A valid submit disables the button
 * and opens the progress dialog modally. A background task then copies logs from the folder
 * CompressLog returns, together with the images, into a logFile staging folder, zips that folder
 * to attachement.zip beside it, and passes address, text and zip path to SendMailFunc. The dialog
 * then shows success or failure, the form hides after success, and submit is enabled again.
 */
using FeedbackCommon.Helpers;
using FeedbackCommon.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using TSICSharpCode.SharpZipLib.Zip;


namespace FeedbackCommon.ViewModels
{
    class FeedBackViewModel : BaseModel
    {

        /// <summary>
        /// Starts true, so logs are attached unless the user turns this off.
        /// </summary>
        private bool _isUploadLog=true;
        /// <summary>
        /// Holds at most two paths, a limit kept by OnAddImage; removal and the submit task work on
        /// this field directly.
        /// </summary>
        private ObservableCollection<string> _imgNameFileList= new ObservableCollection<string>();
        private string _contentTextF =string.Empty;
        /// <summary>
        /// The second answer is required: if it is empty, submit stops and IsContentSWarning is
        /// set.
        /// </summary>
        private string _contentTextS = string.Empty;
        private bool _isContentSWarning;
        private string _email= string.Empty;
        private bool _isEmailError;
        /// <summary>
        /// Cleared while a send runs and set again when the background task ends.
        /// </summary>
        private bool _isEnableSubmit=true;


        public bool IsUploadLog
        {
            set
            {
                _isUploadLog = value;
                OnPropertyChanged(nameof(IsUploadLog));
            }
            get { return _isUploadLog; }

        }
        public ObservableCollection<string> ImgNameFileList
        {
            set
            {
                _imgNameFileList = value;
                OnPropertyChanged(nameof(ImgNameFileList));
            }
            get { return _imgNameFileList; }

        }
        public string ContentTextF
        {
            set
            {
                _contentTextF = value;
                OnPropertyChanged(nameof(ContentTextF));
            }
            get { return _contentTextF; }

        }
        public string ContentTextS
        {
            set
            {
                _contentTextS = value;
                OnPropertyChanged(nameof(ContentTextS));
            }
            get { return _contentTextS; }

        }
        public bool IsContentSWarning
        {
            set
            {
                _isContentSWarning = value;
                OnPropertyChanged(nameof(IsContentSWarning));
            }
            get { return _isContentSWarning; }

        }
        public string Email
        {
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
            get { return _email; }

        }
        public bool IsEmailError
        {
            set
            {
                _isEmailError = value;
                OnPropertyChanged(nameof(IsEmailError));
            }
            get { return _isEmailError; }

        }
        public bool IsEnableSubmit
        {
            set
            {
                _isEnableSubmit = value;
                OnPropertyChanged(nameof(IsEnableSubmit));
            }
            get { return _isEnableSubmit; }

        }
        /// <summary>
        /// 用戶回饋窗口信息
        /// </summary>
        internal string Info { get; set; } = string.Empty;
        /// <summary>
        /// 界面檢視
        /// </summary>
        internal Window View { set; get; }
        /// <summary>
        /// 界面語言
        /// </summary>
        internal CultureInfo CurrentLanguage { set; get; } = new CultureInfo("en-us");

        /// <summary>
        /// 窗口弹窗
        /// </summary>
        private DialogMessageBoxViewModel _dlgVM = new DialogMessageBoxViewModel();

        #region 
        /// <summary>
        /// //寄送產品支援
        /// </summary>
        public VMCommand ProductSupportCommand
        {
            get { return new VMCommand((p) => { CommonAction.OnSupport(); }); }
        }

        /// <summary>
        /// 寄送訂單問題
        /// </summary>
        public VMCommand OrderProblemCommand
        {
            get { return new VMCommand((p) => { CommonAction.OnOrderProblem(); }); }
        }

        public VMCommand AddImageCommand
        {
            get { return new VMCommand(OnAddImage); }
        }
        /// <summary>
        /// Adds one picked image. A path already in the list is ignored, and a third image pushes
        /// out the oldest, so after picking a, b and c the list holds b and c.
        /// </summary>
        private void OnAddImage(object para)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "(*.jpg;*.jpeg;*.gif;*.png)|*.jpg;*.jpeg;*.gif;*.png";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = openFileDialog.FileName;
                if (!ImgNameFileList.Contains(fileName))
                {
                    if (ImgNameFileList.Count >= 2)
                    {
                        ImgNameFileList.RemoveAt(0);
                    }
                
                    ImgNameFileList.Add(fileName);
                }
            }
        }

        public VMCommand RemoveImageCommand
        {
            get { return new VMCommand(OnRemoveImage); }
        }
        private void OnRemoveImage(object para)
        {
            // A parameter that is not a string is ignored.
            string ss = para as string;
            string s = ss;
            if (ss != null&& _imgNameFileList.Contains(s) )
            {
                _imgNameFileList.Remove(s);
            }
        }
      


        public VMCommand SubmitCommand
        {
            get { return new VMCommand(OnSubmit); }
        }
        private void OnSubmit(object para)
        {


            // Checked before validation, so a missing hook throws even when the form is invalid.
            if (CommonAction.SendMailFunc == null) 
            {
                throw new Exception("FeedbackCommon, 未设置SendMailFunc");
            }


            BrushConverter bc = new BrushConverter();
            Brush brush1 = (Brush)bc.ConvertFromString("#FF841B");

            // Both checks run before either early return, so both error flags update on the same
            // click.
            var isvaliedEmail = IsEmail(Email);
            IsEmailError = !isvaliedEmail;


            var isvaliedContentS = !string.IsNullOrEmpty(ContentTextS);
            IsContentSWarning = !isvaliedContentS;


            if (!isvaliedEmail)
            {
                // An invalid address is cleared from the box.
                Email = "";
                return;
            }

            if (!isvaliedContentS)
            {
                return;
            }

            // Blocks a second submit while this one is running.
            IsEnableSubmit = false;


            #region 邮件内容

            // For example, answers a and b with Info x give Q1:a/Q2:b/INFO:x.
            string contentext = "Q1:" + ContentTextF + "/Q2:" + ContentTextS + "/INFO:" + Info;


            #endregion

            // Reset to Sending on every submit because the same dialog view model is reused.
            _dlgVM.State=Enum.FeedBackSendState.Sending;
            var dialog = new Views.DialogMessageBox();
            dialog.DataContext = _dlgVM;
            if (ResourceDictionaryHelper.IsArabel)
            {
                dialog.FlowDirection = FlowDirection.RightToLeft;
            }
            dialog.Owner = View;
            // The work runs on a worker thread because ShowDialog below blocks the UI thread until
            // the dialog closes, so the task has to be started first.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(100);
                bool isSuccess = false;
                try
                {
                 
                    string attachmentPath;
                    // If CompressLog is unset or returns null, Path.Combine throws and the catch
                    // leads to the failure state.
                    var logFilePath = CommonAction.CompressLog?.Invoke();
                    var desFilePath = Path.Combine(logFilePath, "logFile");
                    //清空日志文件夹
                    if (Directory.Exists(desFilePath))
                    {
                        // Removes leftovers of an earlier send so only this submission's files are
                        // zipped.
                        Directory.Delete(desFilePath, true);
                    }

                    if (IsUploadLog)
                    {
                        DirectoryInfo di = new DirectoryInfo(logFilePath);
                        var di2 = di.CreateSubdirectory("logFile");
                        // Copies files whose extension contains log from the whole log folder
                        // tree; CopyFile skips the logFile folder itself.
                        FeedBackHelper.CopyFile(logFilePath, desFilePath, "log");
                        
                        if (_imgNameFileList.Count != 0)
                        {
                            int num = 1;
                            foreach (var image in _imgNameFileList)
                            {
                                // Images are renamed attchment1, attchment2 with their own
                                // extension, so two images with the same file name do not
                                // overwrite each other.
                                File.Copy(image.ToString(),$"{desFilePath}\\attchment{num}{Path.GetExtension(image)}",true);
                                num++;
                            }
                        }
                        // FastZip recurses, so subfolders copied by CopyFile are included; a zip
                        // failure is only logged, and the path below is used anyway.
                        FeedBackCreateZipFile(desFilePath, logFilePath);
                        attachmentPath = logFilePath+"\\attachement.zip";
                    }
                    else if (_imgNameFileList.Count != 0)
                    {
                        // Without logs, only the chosen images are staged and zipped.
                        DirectoryInfo di = new DirectoryInfo(logFilePath);
                        var di2 = di.CreateSubdirectory("logFile");
                        int num = 1;
                        foreach (var image in _imgNameFileList)
                        {
                            File.Copy(image.ToString(),$"{desFilePath}\\attchment{num}{Path.GetExtension(image)}",true);
                            num++;
                        }
                        FeedBackCreateZipFile(desFilePath, logFilePath);
                        attachmentPath = logFilePath + "\\attachement.zip";
                    }
                    else
                    {
                        // No attachment when logs are off and no images were chosen.
                        attachmentPath = null;
                    }

                    //清空日志文件夹
                    if (Directory.Exists(desFilePath))
                    {
                        // Only the staging folder is removed; the zip sits beside it in
                        // logFilePath and stays there for SendMailFunc.
                        Directory.Delete(desFilePath, true);
                    }
                    var emailData = new FeedbackEmilData()
                    {
                        UserEmailAddress = Email,
                        MailContent = contentext,
                        AttachmentPath = attachmentPath,
                    };
                    // Called on the worker thread; only a true result counts as success.
                    isSuccess= CommonAction.SendMailFunc(emailData);


                }
                catch (Exception ex)
                {
                    LogHelper.WriteExceptionLog("Btn_Submit_Click {0}", ex);
                }
                finally
                {
                    // The finally block sets the result state whether sending failed through an
                    // exception or through a false return.
                    if (isSuccess)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Window methods must be called on the UI thread, hence the dispatcher
                            // call.
                            View.Hide();
                        }));

                        _dlgVM.State = Enum.FeedBackSendState.SendSuccess;
                    }
                    else
                    {
                        _dlgVM.State = Enum.FeedBackSendState.SendFail;

                    }
                    // Enabled again after failure and after success.
                    IsEnableSubmit = true;

                }
            });

            dialog.ShowDialog();
        }

        static bool IsEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return false;
            email = email.Trim();
            var regex = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$", RegexOptions.CultureInvariant);
            return regex.IsMatch(email);
        }

        #endregion

        #region 检查并创建.zip使用

        /// <summary>
        /// Zips the whole staging folder, subfolders and empty folders included, to attachement.zip
        /// under targetPath; a missing folder or a zip failure is logged, and no exception leaves
        /// this method.
        /// </summary>
        private void FeedBackCreateZipFile(string filesPath, string targetPath)
        {
            if (!Directory.Exists(filesPath))
            {
                LogHelper.WriteLog("FeedBack : Cannot find directory " + filesPath);
                return;
            }
            string fileZipName = "\\attachement.zip";
            var realTargetPath = targetPath + fileZipName;
            if (File.Exists(realTargetPath))
            {
                File.Delete(realTargetPath);
            }
            try
            {
                FastZip fz = new FastZip();
                fz.CreateEmptyDirectories = true;
                // true makes the zip recurse into subfolders, and the empty filter string keeps
                // every file.
                fz.CreateZip(realTargetPath, filesPath, true, String.Empty);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during processing {0}", ex);
                LogHelper.WriteExceptionLog("Compress Exception during processing {0}", ex);
            }
        }

        #endregion
    }
}
