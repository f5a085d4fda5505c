/*
 * Lets the user pick picture files, or a folder that is searched with its subfolders, lists them,
 * and imports them on request. ImportFiles is static so the camera transfer path can reuse it. It
 * runs a PictureImporter under WaitWindow, reports the imported, skipped and failed counts in one
 * message, and returns the imported count. DoImport passes that count back after the dialog
 * closes.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PictureImportWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureImportWindow : Window
    {
        #region publicメソッド
        //戻り値: 取り込んだ写像の数
        public static int DoImport()
        {
            var wind = new PictureImportWindow();
            wind.ShowDialog();
            return wind.num_import;
        }

        //写像ファイルを取り込み、結果を表示する（カメラ通信と共用）
        public static int ImportFiles(IEnumerable<string> files, string title)
        {
            var p = new WaitWindow.WaitParams
            {
                title = title,
                caption = TextResources.s004_c02_no0001,
                func = o => new PictureImporter().Import(files)
            };
            var r = WaitWindow.DoWait(p) as PictureImporter;
            // The icon is Warning when at least one file failed and Information otherwise; skipped
            // duplicates alone do not raise a warning.
            MessageBox.Show(string.Format(TextResources.s004_c03_no0001, r.num_import, r.num_skip, r.num_fail), title, MessageBoxButton.OK,
                r.num_fail > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
            return r.num_import;
        }
        #endregion

        #region 非公開変数
        /// <summary>
        /// Stays 0 when the dialog is closed without pressing Import.
        /// </summary>
        int num_import = 0;
        List<string> files = new List<string>();
        #endregion

        public PictureImportWindow()
        {
            InitializeComponent();
        }

        #region イベント
        private void buttonFiles_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Title = TextResources.s004_c01_no0001;
            dlg.Filter = TextResources.s004_c01_no0002;
            dlg.Multiselect = true;
            if (dlg.ShowDialog(this) == true)
            {
                // Files picked here are listed as chosen, limited only by the dialog's Filter,
                // while the folder button goes through the .JPG/.MOV check.
                SetFiles(new List<string>(dlg.FileNames));
            }
        }

        private void buttonFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = TextResources.s004_c01_no0003;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SetFiles(PictureImporter.GetPictureFiles(dlg.SelectedPath));
                }
            }
        }

        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            num_import = ImportFiles(files, Title);
            Close();
        }
        #endregion

        void SetFiles(List<string> list)
        {
            files = list;
            listBoxFiles.ItemsSource = files;
            // The previous selection is replaced rather than added to, and Import is enabled only
            // when the list has at least one file.
            buttonImport.IsEnabled = files.Count > 0;
        }
    }
}
