/*
 * Edits the camera folder setting. The box starts from UserSettings, the folder button opens a
 * picker at the current text, and OK saves the value and closes.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// SettingsWindow.xaml の相互作用ロジック
    /// 他の画面やメニューで設定しないユーザー設定 (カメラフォルダ) を編集する
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region publicメソッド
        public static void DoSettings()
        {
            new SettingsWindow().ShowDialog();
        }
        #endregion

        public SettingsWindow()
        {
            InitializeComponent();
            textBoxCameraFolder.Text = UserSettings.Default.CameraFolder;
        }

        #region イベント
        private void buttonCameraFolder_Click(object sender, RoutedEventArgs e)
        {
            string folder = BackupWindow.SelectFolder(TextResources.s025_c02_no0001, textBoxCameraFolder.Text);
            // A null result means the picker was cancelled, so the text is kept.
            if (folder != null) textBoxCameraFolder.Text = folder;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            UserSettings us = UserSettings.Default;
            us.CameraFolder = textBoxCameraFolder.Text;
            // Only OK writes and saves; closing the window any other way discards the edit.
            us.Save();
            Close();
        }
        #endregion
    }
}
