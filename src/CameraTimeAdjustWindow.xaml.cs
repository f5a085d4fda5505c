/*
 * Sets the connected camera's clock to the PC's current time. It can first show a confirmation
 * window with a live clock, and it reports success or failure in a message box. It returns false
 * when no camera is connected, when the confirmation is not accepted, or when SetClock throws.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.CameraLink;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// CameraTimeAdjustWindow.xaml の相互作用ロジック（カメラの時刻合わせ）
    /// </summary>
    public partial class CameraTimeAdjustWindow : Window
    {
        #region publicメソッド
        //confirm: true なら確認画面を表示してから、false なら直ちに時刻を合わせる
        //戻り値: 時刻を合わせた
        public static bool DoTimeAdjust(bool confirm)
        {
            string title = TextResources.s005_c01_no0001;
            if (!CameraDevice.IsConnected)
            {
                MessageBox.Show(TextResources.s004_c04_no0001, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // ShowDialog is true only after buttonSet_Click set DialogResult. Closing the window
            // any other way gives false or null and aborts.
            if (confirm && new CameraTimeAdjustWindow().ShowDialog() != true) return false;

            try
            {
                // The time is taken once, so the clock value and the value shown in the message
                // are the same instant.
                DateTime now = DateTime.Now;
                CameraDevice.SetClock(now);
                MessageBox.Show(string.Format(TextResources.s005_c03_no0001, now), title, MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show(TextResources.s005_c04_no0001, title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The 0.2-second interval keeps the displayed seconds close to the real clock while the
        /// dialog is open.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.2) };

        public CameraTimeAdjustWindow()
        {
            InitializeComponent();

            timer.Tick += (s, e) => textBlockTime.Text = DateTime.Now.ToString();
            timer.Start();
            // Stopping on Closed keeps the timer from ticking after the window is gone.
            Closed += (s, e) => timer.Stop();
        }

        #region イベント
        private void buttonSet_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion
    }
}
