/*
 * Deletes image-folder files that no non-deleted picture row refers to; rows in the trash still
 * count as in use. The file names in use are read from the database first, and nothing is deleted
 * if that read fails. Files are matched by name only, ignoring case. The number of files deleted
 * is shown afterwards.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// DataFolderCleanUpWindow.xaml の相互作用ロジック
    /// 画像フォルダから、削除されていない画像 (col_delete_flag = 0、ゴミ箱内を含む) のどれにも使われていないファイルを削除する
    /// </summary>
    public partial class DataFolderCleanUpWindow : Window
    {
        #region publicメソッド
        public static void DoCleanUp()
        {
            new DataFolderCleanUpWindow().ShowDialog();
        }
        #endregion

        public DataFolderCleanUpWindow()
        {
            InitializeComponent();
            textBlockFolder.Text = AppSettings.Default.ImageFileDir;
        }

        #region イベント
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            var num = WaitWindow.DoWait(new WaitWindow.WaitParams()
            {
                title = Title,
                caption = TextResources.s022_c03_no0001,
                func = o => CleanUp()
            });
            // CleanUp returns the count boxed as an object, or null on failure. A count of 0 is
            // still success.
            if (num != null)
                MessageBox.Show(string.Format(TextResources.s022_c03_no0002, num), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(TextResources.s022_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
        #endregion

        #region データフォルダ整理
        // 削除したファイルの数 (失敗時は null)
        private static object CleanUp()
        {
            try
            {
                var names = new LinqDBAccess()
                {
                    cbfunc = ctx => ctx.GetTable<PicturesInformation>().Where(t => !t.DeletFlag).Select(t => t.FilePhysicalName).ToList()
                }.DoAccess() as List<string>;
                if (names == null) return null; // 読めなければ何も消さない

                Directory.CreateDirectory(AppSettings.Default.ImageFileDir); // 画像を取り込むまでは画像フォルダがない
                // Null physical names are dropped. Names match case-insensitively, as Windows file
                // names do.
                var used = new HashSet<string>(names.Where(s => s != null), StringComparer.OrdinalIgnoreCase);
                int num = 0;
                // Only files directly in the image folder are checked; subfolders and their
                // contents are left alone.
                foreach (string f in Directory.GetFiles(AppSettings.Default.ImageFileDir))
                {
                    if (used.Contains(Path.GetFileName(f))) continue;
                    File.Delete(f);
                    num++;
                }
                // If File.Delete throws partway through, the files already removed stay deleted
                // and null is returned instead of the count.
                return num;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLines("[DataFolderCleanUpWindow]", ex.Message);
                return null;
            }
        }
        #endregion
    }
}
