/*
 * Backup dialog that copies the database file and the whole image folder into a new timestamped
 * folder inside a folder the user picks. The folder-copy and folder-picker helpers here are also
 * used by the restore and data-folder-move windows. The copy runs through WaitWindow, and its
 * Exception result, null on success, picks the message shown. The database file is copied under
 * the shared database lock, so no write lands mid-copy.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.IO;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// BackupWindow.xaml の相互作用ロジック
    /// データベースファイルと画像フォルダを、選択したフォルダ内の日時付きバックアップフォルダにコピーする
    /// </summary>
    public partial class BackupWindow : Window
    {
        #region publicメソッド
        /// <summary>
        /// func is the caller's command callback. It is invoked by name, here "StopCameraAuto".
        /// </summary>
        public static void DoBackup(Func<string, object, object> func)
        {
            new BackupWindow(func).ShowDialog();
        }
        #endregion

        #region バックアップフォルダの構成とファイル操作 (RestoreWindow, DataFolderMoveWindow と共用)
        // バックアップフォルダ: <ProductName>_backup_yyyyMMddHHmmss\<データベースファイル> と Images\
        internal const string ImagesFolderName = "Images";

        // フォルダの中身をサブフォルダごとコピーする
        internal static void CopyFolder(string src, string dst)
        {
            // Recurses depth-first. Existing files at the destination are overwritten, and no
            // files are removed from dst.
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(src)) CopyFolder(d, Path.Combine(dst, Path.GetFileName(d)));
        }

        // フォルダ選択 (キャンセル時は null)
        internal static string SelectFolder(string description, string path = "")
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog() { Description = description, SelectedPath = path })
            {
                // Any result other than OK, including closing the dialog, returns null, which
                // callers treat as cancel.
                return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
            }
        }
        #endregion

        private Func<string, object, object> _func;

        public BackupWindow(Func<string, object, object> func)
        {
            InitializeComponent();
            _func = func;
        }

        #region イベント
        private void buttonFolder_Click(object sender, RoutedEventArgs e)
        {
            string folder = SelectFolder(TextResources.s020_c02_no0001);
            if (folder == null) return;
            textBlockFolder.Text = folder;
            // OK stays disabled until a folder has been chosen, so buttonOK_Click can rely on
            // textBlockFolder holding a path.
            buttonOK.IsEnabled = true;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Automatic camera import is stopped before copying, so no new images arrive in the
            // image folder during the copy.
            _func("StopCameraAuto", null);
            // The yyyyMMddHHmmss stamp is 14 digits, so each run to the same parent folder gets a
            // new name unless two runs start within the same second.
            string dst = Path.Combine(textBlockFolder.Text, AppSettings.Default.ProductName + "_backup_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            var ex = WaitWindow.DoWait(new WaitWindow.WaitParams()
            {
                title = Title,
                caption = TextResources.s020_c03_no0001,
                func = o => Backup(dst)
            }) as Exception;
            if (ex == null)
                MessageBox.Show(string.Format(TextResources.s020_c03_no0002, dst), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(TextResources.s020_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
        #endregion

        #region バックアップ
        /// <summary>
        /// Returns null on success or the caught exception. The exception is also logged, and the
        /// caller only shows a generic error.
        /// </summary>
        private static Exception Backup(string dst)
        {
            try
            {
                Directory.CreateDirectory(dst);
                lock (DBLockClass.DBLockObject) // コピー中はデータベースに書き込ませない
                {
                    // The destination folder is new, so File.Copy without overwrite does not
                    // collide. The file keeps its original name.
                    File.Copy(AppSettings.Default.DatabaseFile, Path.Combine(dst, Path.GetFileName(AppSettings.Default.DatabaseFile)));
                }
                Directory.CreateDirectory(AppSettings.Default.ImageFileDir); // 画像を取り込むまでは画像フォルダがない
                // Images go into an "Images" subfolder next to the database copy, the layout the
                // restore side expects.
                CopyFolder(AppSettings.Default.ImageFileDir, Path.Combine(dst, ImagesFolderName));
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLines("[BackupWindow]", ex.Message);
                return ex;
            }
        }
        #endregion
    }
}
