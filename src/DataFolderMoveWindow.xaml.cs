/*
 * Moves the image folder into a user-chosen parent folder and saves the new location in
 * AppSettings.ImageFileDir. Before the move, camera auto-import is stopped and every view showing
 * images is closed through the caller's callback. The list is refreshed afterwards whether the
 * move succeeded or not. The move is copy, then save setting, then delete source, so a failed copy
 * leaves the old setting in place.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System;
using System.IO;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// DataFolderMoveWindow.xaml の相互作用ロジック
    /// 画像フォルダを選択したフォルダの中へ移動し、AppSettings.ImageFileDir を保存する
    /// </summary>
    public partial class DataFolderMoveWindow : Window
    {
        #region publicメソッド
        public static void DoMove(Func<string, object, object> func)
        {
            new DataFolderMoveWindow(func).ShowDialog();
        }
        #endregion

        private Func<string, object, object> _func;

        public DataFolderMoveWindow(Func<string, object, object> func)
        {
            InitializeComponent();
            _func = func;
            textBlockCurrent.Text = AppSettings.Default.ImageFileDir;
        }

        #region イベント
        private void buttonFolder_Click(object sender, RoutedEventArgs e)
        {
            string folder = BackupWindow.SelectFolder(TextResources.s023_c02_no0001);
            if (folder == null) return;
            // Trimming trailing separators keeps GetFileName from returning an empty string. For
            // example, current "C:\Data\Images\" with chosen "D:\New" gives "D:\New\Images".
            textBlockFolder.Text = Path.Combine(folder, Path.GetFileName(textBlockCurrent.Text.TrimEnd('\\', '/')));
            buttonOK.IsEnabled = true;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string src = textBlockCurrent.Text, dst = textBlockFolder.Text;
            // The target must not exist yet, so the move never merges into or overwrites an
            // existing folder.
            if (Directory.Exists(dst))
            {
                MessageBox.Show(string.Format(TextResources.s023_c04_no0001, dst), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 画像を表示している画面を閉じてから移動する
            _func("StopCameraAuto", null);
            _func("ClosePicturesWindow", null);
            _func("CloseAllTabs", null);
            var ex = WaitWindow.DoWait(new WaitWindow.WaitParams()
            {
                title = Title,
                caption = TextResources.s023_c03_no0001,
                func = o => Move(src, dst)
            }) as Exception;
            // Runs on failure too, because the tabs and picture window were already closed.
            _func("RefreshListData", null);
            if (ex == null)
                MessageBox.Show(string.Format(TextResources.s023_c03_no0002, dst), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(TextResources.s023_c04_no0002, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
        #endregion

        #region データフォルダ移動
        // コピーし終えてから設定を切り替え、元のフォルダを消す (ドライブをまたぐ移動にも対応)
        private static Exception Move(string src, string dst)
        {
            try
            {
                // Creating src first lets CopyFolder and Directory.Delete work before any image
                // has been imported.
                Directory.CreateDirectory(src); // 画像を取り込むまでは画像フォルダがない
                BackupWindow.CopyFolder(src, dst);
                // The setting changes only after the copy has finished. Save persists it because
                // ImageFileDir is user-scoped.
                AppSettings.Default.ImageFileDir = dst;
                AppSettings.Default.Save();
                // If the delete throws, the setting already points to dst and the exception is
                // still returned as failure.
                Directory.Delete(src, true);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLines("[DataFolderMoveWindow]", ex.Message);
                return ex;
            }
        }
        #endregion
    }
}
