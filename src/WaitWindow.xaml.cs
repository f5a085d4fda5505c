/*
 * Runs a caller's function on a thread-pool task while a modal window is shown, then hands back
 * its result or rethrows its exception on the calling thread. DoWait builds the window and blocks
 * in ShowDialog; once the content is rendered the work starts, and when it ends the window sets
 * done and closes itself, which is the only state in which Closing lets it close. A cancellable
 * function gets the token of the window's CancellationTokenSource, and the cancel button appears
 * after showcancelafter milliseconds.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 処理中ウィンドウ: func をワーカースレッドで実行し、その間モーダルで表示する
    /// </summary>
    public partial class WaitWindow : Window
    {
        public class WaitParams
        {
            public string title;
            public string caption;
            public string cancelcaption;
            public int showcancelafter;     // キャンセルボタンを表示するまでのミリ秒
            public object obj;              // func に渡す引数
            public Func<object, object> func;
            /// <summary>
            /// When cancellablefunc is set it is the one run and func is ignored; otherwise func is
            /// called with obj.
            /// </summary>
            public Func<object, CancellationToken, object> cancellablefunc;
        }

        readonly WaitParams p;
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        object result;
        ExceptionDispatchInfo error;
        bool done = false;

        WaitWindow(WaitParams p)
        {
            InitializeComponent();
            this.p = p;
            Title = p.title ?? "";
            textBlockCaption.Text = p.caption ?? textBlockCaption.Text;
            buttonCancel.Content = p.cancelcaption ?? buttonCancel.Content;
            // The owner is whichever application window is active at construction, or null when
            // there is none or no Application exists.
            Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(o => o.IsActive);
        }

        // 処理結果 (func の戻り値) を返す。func の例外はここから投げ直す
        public static object DoWait(WaitParams p)
        {
            var w = new WaitWindow(p);
            w.ShowDialog();
            // Throw rethrows the worker's exception with its original stack trace, so DoWait's
            // caller sees it as if the function had thrown directly.
            w.error?.Throw();
            return w.result;
        }

        // ワーカースレッドから呼ぶ: それまでに ctx へ Post した処理の完了を待つ
        public static void WaitForPostCompletion(SynchronizationContext ctx)
        {
            // Send blocks the worker thread until the empty delegate has run on the context's
            // thread.
            ctx.Send(o => { }, null);
        }

        #region イベント
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            if (p.cancellablefunc != null)
                _ = Task.Delay(p.showcancelafter).ContinueWith(t => buttonCancel.Visibility = Visibility.Visible, TaskScheduler.FromCurrentSynchronizationContext());
            try
            {
                // The cancellable function is chosen here again, so the cancel button is shown
                // only when a token can actually reach the work.
                result = await Task.Run(() => p.cancellablefunc != null ? p.cancellablefunc(p.obj, cts.Token) : p.func(p.obj));
            }
            catch (Exception ex)
            {
                error = ExceptionDispatchInfo.Capture(ex);
            }
            done = true;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Refuses every close, including the title bar button and Alt+F4, while the work runs;
            // the Close after the await passes only because done is set just before it.
            e.Cancel = !done;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancellation is cooperative: the function must observe the token, and the window
            // stays open until it returns; disabling the button keeps a second click from doing
            // anything.
            cts.Cancel();
            buttonCancel.IsEnabled = false;
        }
        #endregion
    }
}
