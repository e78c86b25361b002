/*
 * Opens the feedback window and offers zip helpers for folders of files. The static constructor
 * loads the resource dictionaries before any member runs. ShowFeedBackWin checks that CompressLog
 * is set and picks the language, then builds the view model and view on the UI dispatcher and
 * shows them modally. CreateZipFile can first stage a filtered copy of a folder through CopyFile,
 * then zips the top-level files of the source or staged folder and removes the staging folder
 * afterwards.
 */
using FeedbackCommon.ViewModels;
using FeedbackCommon.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using TSICSharpCode.SharpZipLib.Zip;


namespace FeedbackCommon.Helpers
{
    public class FeedBackHelper
    {
       
        
        /// <summary>
        /// Runs once, before the first use of any static member, so resources exist before
        /// ShowFeedBackWin reads or changes the current culture.
        /// </summary>
        static FeedBackHelper()
        {
            ResourceDictionaryHelper.Init();


        }

        /// <summary>
        /// A null culture keeps the language already loaded; info is added to the mail body after
        /// INFO. The call waits until the window closes, because Dispatcher.Invoke is synchronous
        /// and ShowDialog is modal.
        /// </summary>
        public static void ShowFeedBackWin(CultureInfo culture, string info = "", Window owner = null)
        {
            if (CommonAction.CompressLog == null)
            {
                throw new Exception("Must subscribe CommonUrlAction.CompressLog event!");
            }
       
            if (culture != null)
            {
                ResourceDictionaryHelper.InitLanguageResource(culture);
            }
            else
            {

                // Keeps vm.CurrentLanguage in step with the language resources that are already
                // loaded.
                culture = ResourceDictionaryHelper.CurrentCulture;
            }



            // Invoke runs the delegate on the UI thread and waits for it, so the window can also
            // be opened from a worker thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    var vm = new FeedBackViewModel();
                    vm.CurrentLanguage = culture;
                    vm.Info = info;
              
                    var view = new FeedBackView()
                    {
                        DataContext = vm
                    };
                    // The view model needs the window to hide it after a successful send and to
                    // own the progress dialog.
                    vm.View = view;
                    // When IsArabel is set, the whole window is mirrored right to left.
                    if (ResourceDictionaryHelper.IsArabel)
                    {
                        view.FlowDirection = FlowDirection.RightToLeft;
                    }

                    if (owner != null)
                    {
                        view.Owner = owner;
                    }
                    view.ShowDialog();
                }
                catch (Exception e)
                { }
            }));
        }



        #region 压缩文件夹内的文件夹以及文件

        /// <summary>
        /// 压缩要上传的文件夹，此处的copy为此处的压缩地址中是否存放原文件路径的文件，即是否在工程中生成log文件夹，copy为true生成，反之则反
        /// </summary>
        /// <param name="filesPath">复制的此路径</param>
        /// <param name="targetPath">目标压缩目录，为空时使用filesPath</param>
        /// <param name="fileZipName">压缩的文件名，不为空的情况下，可以进行文件名的修改,为空则默认fileZip.zip</param>
        /// <param name="fileType">压缩的文件类型，默认全选*</param>
        public static void CreateZipFile(string filesPath, bool copy,string targetPath="", string fileZipName = "", string fileType="*")
        {
            // A missing source folder only writes to the console and returns; no zip is created.
            if (!Directory.Exists(filesPath))
            {
                Console.WriteLine("Cannot find directory '{0}'", filesPath);
                return;
            }

            if (string.IsNullOrEmpty(targetPath))
            {
                targetPath = filesPath;
            }

            if (string.IsNullOrEmpty(fileZipName))
            {
                // The leading backslash puts the zip inside targetPath; for example targetPath
                // C:\logs with name report.zip gives C:\logs\report.zip.
                fileZipName = "\\fileZip.zip";
            }
            else
            {
                fileZipName = "\\" + fileZipName  ;
            }


            var realTargetPath = targetPath + fileZipName;
            // An existing zip with the same name is replaced, not appended to.
            if (File.Exists(realTargetPath))
            {
                File.Delete(realTargetPath);
            }

            // With copy set, files are staged under filesPath\logFile, zipped from there, and the
            // staging folder is deleted afterwards, also when zipping fails; a failure is rethrown.
            if (copy)
            {
                DirectoryInfo di = new DirectoryInfo(filesPath);
                var di2 = di.CreateSubdirectory("logFile");
                string desPath= Path.Combine(filesPath, "logFile");
                // The logFile folder lies inside filesPath, and CopyFile skips it during its walk,
                // so the staged copy is not copied into itself.
                CopyFile(filesPath, desPath, fileType);
                filesPath = desPath;
            }

            try
            {
                // GetFiles is not recursive, so only files directly inside the folder are zipped;
                // files that CopyFile staged into subfolders are not included.
                string[] filenames = Directory.GetFiles(filesPath);
             
                using (ZipOutputStream s = new ZipOutputStream(File.Create(realTargetPath)))
                {
                    // Level 9 is the strongest deflate setting; the 50 KB buffer is reused for
                    // every entry.
                    s.SetLevel(9);
                    byte[] buffer = new byte[51200];

                    foreach (string file in filenames)
                    {
                        if (fileType != "*")
                        {
                            // fileType is matched as a substring of the lowercased extension with
                            // its dot, so "log" matches ".log" and also ".logx", while a fileType
                            // with uppercase letters matches nothing.
                            if (Path.GetExtension(file).ToLower().Contains(fileType))
                            {
                                FileZipEntry(file, s, buffer);
                            }
                        }
                        else
                        {
                            FileZipEntry(file, s, buffer);
                        }
                      
                    }

                    // Finish writes the zip's central directory; the using block then disposes the
                    // already closed stream.
                    s.Finish();
                    s.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during processing {0}", ex);
                // A bare throw rethrows with the original stack trace after the console message.
                throw;
            }
            finally
            {
                if (copy)
                {
                    // Deletes the staged copy recursively; filesPath points at the logFile folder
                    // at this point.
                    Directory.Delete(filesPath, true);
                }
            }
        }

        /// <summary>
        /// Each entry is flat and named by the file name only, and it is stamped with the current
        /// time, not the file's own time.
        /// </summary>
        private static void FileZipEntry(string file,ZipOutputStream s,byte[] buffer)
        {   
            ZipEntry entry = new ZipEntry(Path.GetFileName(file));
            entry.DateTime = DateTime.Now;
            s.PutNextEntry(entry);
            using (FileStream fs = File.OpenRead(file))
            {
                int sourceBytes;
                do
                {
                    // The loop ends after a zero-byte read; writing that empty chunk adds nothing.
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    s.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0);
            }
        }


        /// <summary>
        /// 将src下的文件（含子文件夹）复制到saveFilePath
        /// </summary>
        /// <param name="src">希望复制的路径</param>
        /// <param name="saveFilePath">此路径一般指向要压缩的文件路径</param>
        /// <param name="fileType">自定义文件类型，默认全类型*</param>
        public static void CopyFile(string src, string saveFilePath, string fileType = "*")
        {
            // Walks src and its subfolders breadth-first, using a queue instead of recursion.
            Queue<string> dires = new Queue<string>();
            dires.Enqueue(src);
            do
            {
                string folder = dires.Dequeue();

                // The destination folder is skipped before its subfolders are queued, so nothing
                // under it is visited; this allows the destination to sit inside src.
                if (saveFilePath.Equals(folder,StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Maps a source path to the destination by text replacement; for src C:\a and
                // destination C:\a\logFile, C:\a\x becomes C:\a\logFile\x.
                string desFolder = folder.Replace(src, saveFilePath);
                if (!Directory.Exists(desFolder))
                {
                    Directory.CreateDirectory(desFolder);
                }

                var subDires = Directory.GetDirectories(folder);
                foreach (var item in subDires)
                {
                    dires.Enqueue(item);
                }

                var filenames = Directory.GetFiles(folder);
                //拷贝文件
                foreach (var item in filenames)
                {

                    if (fileType == "*" || Path.GetExtension(item).ToLower().Contains(fileType))
                    {
                        var path = item.Replace(src, saveFilePath);
                        // A file that already exists at the destination is left as it is.
                        if (!File.Exists(path))
                        {
                            File.Copy(item, path, true);
                        }

                    }
              


                }

            }
            while (dires.Count > 0);

        }

        #endregion

    }
}
