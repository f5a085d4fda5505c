/*
 * Nested helper types for the main window: a validation rule that always fails, a remoting object
 * that hands a second launch's arguments to the UI thread, a tab-info record, and a poller for a
 * capture-data folder. The poller runs a one-shot timer, and each tick reports through its
 * callback whether any CSV file exists in the configured folder. The owner sets config and cb,
 * calls StartTimer, and calls ContinueTimer to arm the next check.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.IO;


using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using DORDARIO.DzIMAGE.DzImageViewer.CameraLink;

using Primitives = System.Windows.Controls.Primitives;

using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Drawing.Drawing2D;
using Microsoft.Win32;



namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region データ領域アイテムのスタイル　デザイン違い対応
        private class DummyValidationRule : ValidationRule
        {
            /// <summary>
            /// Reports every value as invalid, with no error content.
            /// </summary>
            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                return new ValidationResult(false, null);
            }
        }
        #endregion

        #region 2重起動引数受け渡し用　.Net リモート
        /// <summary>
        /// 2重起動 送受信クラス
        /// </summary>
        public class ipcclass : MarshalByRefObject
        {
            public SynchronizationContext context = null;
            public SendOrPostCallback cb = s => { };

            /// <summary>
            /// Posts a copy of the arguments so the UI thread does not share the caller's array;
            /// with no context set, nothing is delivered.
            /// </summary>
            public void proc(string[] args)
            {
                // UIスレッドに投げる。
                this.context?.Post(this.cb, args.Clone());
            }

            /// <summary>
            /// Returning null gives the remoting object an unlimited lease, so it is not collected
            /// while it waits for calls.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
        #endregion

        class IpcTabInfoClass
        {
            public IpcTabInfoKind kind;
            public string value;
        }

        // 撮影データフォルダ監視 Class。
        class PatientInfoFolderRegistClass
        {
            internal AppSettings.PatientInfoFolderRegistConfigClass config = null;
            private System.Timers.Timer timer = null;
            internal Action<bool> cb = null;

            internal void StartTimer(double sec = 0.1)
            {
                // Seconds are converted to milliseconds, so the default 0.1 gives 100 ms.
                double interval = sec * 1000;
                if (this.timer == null)
                {
                    // 生成
                    this.timer = new System.Timers.Timer(interval)
                    {
                        AutoReset = false
                    };
                    // AutoReset is false, so the timer fires once and must be restarted to poll
                    // again.
                    this.timer.Elapsed += new System.Timers.ElapsedEventHandler(elapsed);
                    this.timer.Start();
                }
                else
                {
                    // 起動
                    this.timer.Start();
                    this.timer.Interval = interval;
                }
            }
            internal void ContinueTimer()
            {
                // Interval from the config is in seconds, like the sec parameter.
                this.StartTimer(this.config.Interval);
            }
            internal void StopTimer()
            {
                this.timer?.Stop();
            }
            internal void DisposeTimer()
            {
                this.StopTimer();
                this.timer?.Dispose();
                this.timer = null;
            }
            private void elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                // Runs on a thread-pool thread, so cb is invoked off the UI thread.
                this.cb?.Invoke(this.CheckFolder());
            }
            private bool CheckFolder()
            {
                bool c;
                try
                {
                    // The length check keeps only files whose extension is exactly four
                    // characters, since a three-letter pattern can also match longer extensions.
                    c = (from o in Directory.EnumerateFiles(this.config.Folder, "*.csv")
                         where System.IO.Path.GetExtension(o).Length == 4
                         select o).Any();
                }
                catch
                {
                    // Any failure, such as a missing or unreadable folder, counts as no file
                    // found.
                    c = false;
                }
                return c;
            }
        }
    }

}
