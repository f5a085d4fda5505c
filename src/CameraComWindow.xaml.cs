/*
 * Camera transfer dialog. It lists the picture files on the connected camera and imports them all
 * through PictureImportWindow. In auto mode the import starts as soon as the window has rendered,
 * and the window closes itself afterwards. The caller gets the number of imported pictures, or 0
 * when no camera is connected or the user closes without importing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.CameraLink;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// CameraComWindow.xaml の相互作用ロジック（カメラ通信）
    /// </summary>
    public partial class CameraComWindow : Window
    {
        #region publicメソッド
        //auto: true ならカメラ自動取込（表示と同時に取込を開始する）
        //戻り値: 取り込んだ写像の数
        public static int DoCameraCom(bool auto)
        {
            if (!CameraDevice.IsConnected)
            {
                MessageBox.Show(TextResources.s004_c04_no0001, TextResources.s004_c04_no0002, MessageBoxButton.OK, MessageBoxImage.Warning);
                return 0;
            }
            var wind = new CameraComWindow(auto);
            wind.ShowDialog();
            // num_import stays 0 unless buttonImport_Click ran before the dialog closed.
            return wind.num_import;
        }
        #endregion

        #region 非公開変数
        bool auto;
        int num_import = 0;
        List<string> files;
        #endregion

        public CameraComWindow(bool auto)
        {
            InitializeComponent();

            this.auto = auto;
            // The file list is read once here. The list box shows names only, while the full paths
            // in files are what get imported.
            files = CameraDevice.GetPictureFiles();
            listBoxFiles.ItemsSource = files.Select(Path.GetFileName).ToList();
            // Import is enabled only when the camera reported at least one file.
            buttonImport.IsEnabled = files.Count > 0;
        }

        #region イベント
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered is used so the window is visible while the import runs. Sender and
            // args are unused, so nulls are passed.
            if (auto) buttonImport_Click(null, null);
        }

        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            // Every listed file is imported. The window then closes, which ends the ShowDialog
            // call in DoCameraCom.
            num_import = PictureImportWindow.ImportFiles(files, Title);
            Close();
        }
        #endregion
    }
}
