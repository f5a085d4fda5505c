/*
 * Replaces the database file and the image folder with the contents of a backup folder. OK checks
 * that the folder holds a file with the database's file name and the images subfolder, then asks
 * for confirmation. It asks the owner through _func to stop the camera and close every view of
 * pictures, then runs Restore under WaitWindow. Whatever the result, it then asks the owner to
 * refresh its lists.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// RestoreWindow.xaml の相互作用ロジック
    /// BackupWindow で作ったバックアップフォルダでデータベースファイルと画像フォルダを置き換える
    /// </summary>
    public partial class RestoreWindow : Window
    {
        #region publicメソッド
        public static void DoRestore(Func<string, object, object> func)
        {
            new RestoreWindow(func).ShowDialog();
        }
        #endregion

        /// <summary>
        /// Owner callback; it is called without a null check, so callers must pass one.
        /// </summary>
        private Func<string, object, object> _func;

        public RestoreWindow(Func<string, object, object> func)
        {
            InitializeComponent();
            _func = func;
        }

        #region イベント
        private void buttonFolder_Click(object sender, RoutedEventArgs e)
        {
            string folder = BackupWindow.SelectFolder(TextResources.s021_c02_no0001);
            if (folder == null) return;
            textBlockFolder.Text = folder;
            buttonOK.IsEnabled = true;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string src = textBlockFolder.Text;
            // Only the file name part of the configured database path is looked for in the backup
            // folder.
            if (!File.Exists(Path.Combine(src, Path.GetFileName(AppSettings.Default.DatabaseFile))) || !Directory.Exists(Path.Combine(src, BackupWindow.ImagesFolderName)))
            {
                MessageBox.Show(TextResources.s021_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (MessageBox.Show(TextResources.s021_c03_no0001, Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;

            // 画像を表示している画面を閉じてから置き換える
            _func("StopCameraAuto", null);
            _func("ClosePicturesWindow", null);
            _func("CloseAllTabs", null);
            var ex = WaitWindow.DoWait(new WaitWindow.WaitParams()
            {
                title = Title,
                caption = TextResources.s021_c03_no0002,
                func = o => Restore(src)
            }) as Exception;
            // Runs after success and failure alike, since either may have changed the files on
            // disk.
            _func("RefreshListData", null);
            if (ex == null)
                MessageBox.Show(TextResources.s021_c03_no0003, Title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(TextResources.s021_c04_no0002, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
        #endregion

        #region リストア
        /// <summary>
        /// Returns the exception instead of throwing, so the WaitWindow result can be tested with
        /// as Exception; null means success.
        /// </summary>
        private static Exception Restore(string src)
        {
            try
            {
                string db = AppSettings.Default.DatabaseFile;
                // SimpleDBReader and SimpleDBWriter take this same lock, so their calls wait until
                // the copy is done.
                lock (DBLockClass.DBLockObject) // 置き換え中はデータベースに触らせない
                {
                    // Closes pooled SQLite connections so the database file can be overwritten.
                    SQLiteConnection.ClearAllPools();
                    GC.Collect(); // LINQ to SQL が破棄しないコマンドを解放してファイルを閉じる
                    GC.WaitForPendingFinalizers();
                    File.Copy(Path.Combine(src, Path.GetFileName(db)), db, true);
                }
                string dir = AppSettings.Default.ImageFileDir;
                // The image folder is replaced outside the lock. A failure here leaves the
                // database already restored while the images are only partly copied.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                BackupWindow.CopyFolder(Path.Combine(src, BackupWindow.ImagesFolderName), dir);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLines("[RestoreWindow]", ex.Message);
                return ex;
            }
        }
        #endregion
    }
}
