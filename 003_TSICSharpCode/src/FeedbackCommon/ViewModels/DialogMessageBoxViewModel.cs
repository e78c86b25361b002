/*
 * Backs the progress dialog shown while feedback is sent: State switches its content between
 * sending, success and failure, and the two image properties supply the status icons. The icons
 * are loaded once in the constructor from paths held by ResourceDictionaryHelper.
 * ProductSupportCommand raises the host's support event.
 */
using FeedbackCommon.Enum;
using FeedbackCommon.Helpers;
using FeedbackCommon.Models;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FeedbackCommon.ViewModels
{
    class DialogMessageBoxViewModel : BaseModel
    {

        private FeedBackSendState _state;

        private ImageSource _imgErrorSource;
        private ImageSource _imgSuccessSource;


        /// <summary>
        /// Written both on the UI thread and from the background send task.
        /// </summary>
        public FeedBackSendState State
        {
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
            get { return _state; }

        }

        public ImageSource ImgErrorSource
        {
            set
            {
                _imgErrorSource = value;
                OnPropertyChanged(nameof(ImgErrorSource));
            }

            get { return _imgErrorSource; }
        }
        public ImageSource ImgSuccessSource
        {
            set
            {
                _imgSuccessSource = value;
                OnPropertyChanged(nameof(ImgSuccessSource));
            }

            get { return _imgSuccessSource; }
        }
        public VMCommand ProductSupportCommand
        {
            // A new command object is created each time the property is read.
            get { return new VMCommand((p) => { CommonAction.OnSupport(); }); }
        }


        #region 构造及初始化

        internal DialogMessageBoxViewModel()
        {
            InitImages();
        }


        internal void InitImages()
        {
            ImgErrorSource = NewBitmapImage(ResourceDictionaryHelper.ErrorImagePath);
            ImgSuccessSource = NewBitmapImage(ResourceDictionaryHelper.SuccessImagePath);
        }




        /// <summary>
        /// Resolves an icon path in three steps: a path starting with pack is used as a URI
        /// directly; otherwise a file at that relative path next to the entry assembly is
        /// preferred; failing that, the raw path is tried as a URI. Any exception, for example from
        /// a null path or a malformed URI, goes to the console and null is returned.
        /// </summary>
        private ImageSource NewBitmapImage(string iconPath)
        {
            BitmapImage ib = null;
            try
            {

                if (iconPath.StartsWith("pack"))
                {
                    ib = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute));
                    return ib;
                }
                var p = System.Reflection.Assembly.GetEntryAssembly().Location;
                var path = System.IO.Path.GetDirectoryName(p);
                // For example Images\error.png becomes <entry assembly folder>\Images\error.png,
                // which is used if that file exists.
                var filePath = System.IO.Path.Combine(path, iconPath);
                if (System.IO.File.Exists(filePath))
                {
                    ib = new BitmapImage(new Uri(filePath, UriKind.RelativeOrAbsolute));
                }
                else
                {
                    ib = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute));
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex}");
            }
            return ib;
        }


        #endregion

    }







}
