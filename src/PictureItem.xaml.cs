/*
 * Shows one picture or movie taken from a VPicturesInformation data context, with zoom,
 * drag-scrolling, a mark toggle and drag-and-drop of the whole item. Requests that concern other
 * items go through OwnerFunc, a string-keyed callback. Before applying a user zoom or drag-scroll,
 * the control asks QueryZoom or QueryScroll. It reports Remove, UpdateMark, UpdateLinkState,
 * OpenPictureWindow and SetAllowDrop. Zoom and scroll stay consistent through _ppi_before, a
 * snapshot of the scroll viewer's viewport, extent and offset; the ScrollChanged and slider
 * ValueChanged handlers are detached while the code moves them itself, so its own changes do not
 * loop back. LoadPicture needs the DataContext set and reports completion through an optional
 * TaskCompletionSource.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PictureItem.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureItem : UserControl
    {
        /// <summary>
        /// The first argument names a request such as "Remove" or "QueryZoom" and the second
        /// carries its payload; for the Query requests the return value is cast to bool to decide
        /// whether to go ahead.
        /// </summary>
        public Func<string, object, object> OwnerFunc { get; set; } = null;
        TaskCompletionSource<bool> tcs_PictureLoad = null;
        /// <summary>
        /// Magnification is 2^(level/5), so level 0 is 100%, 5 is 200%, 10 is 400% and 20 is 1600%.
        /// </summary>
        int zoom_level = 0;
        int zoom_max = 20;   // MAX 1600%
        /// <summary>
        /// Last known viewport, extent and offset of PictureScrollViewer; zoom and resize read it
        /// as the earlier view so the same part of the picture stays in sight.
        /// </summary>
        PicturePositionInfo _ppi_before = null;
        Point? _startpoint = null;
        Point _scrollmousepoint;
        bool _scrollmousedown = false;

        public PictureItem()
        {
            InitializeComponent();
        }

        public PictureItem(Func<string, object, object> OwnerFunc)
            :this()
        {
            this.OwnerFunc = OwnerFunc;
        }

        #region ユーザの操作

        #region メニュー操作

        // 拡大画像表示
        private void MenuItem_OpenPicture_Click(object sender, RoutedEventArgs e)
        {
            OpenPictureWindow();
        }

        // 画像削除
        private void MenuItem_Remove_Click(object sender, RoutedEventArgs e)
        {
            OwnerFunc?.Invoke("Remove", this);
        }

        // 全画像削除
        private void MenuItem_RemoveAll_Click(object sender, RoutedEventArgs e)
        {
            OwnerFunc?.Invoke("RemoveAll", null);
        }

        // 動画再生
        private void MenuItem_Play_Click(object sender, RoutedEventArgs e)
        {
            // MediaElement honours Play, Pause and Stop calls only when LoadedBehavior is Manual.
            _PictureMediaElement.LoadedBehavior = MediaState.Manual;
            try
            {
                // If playback already reached the end, Stop rewinds first so Play starts over;
                // reading NaturalDuration.TimeSpan throws while the duration is unknown, and then
                // it just plays.
                if (_PictureMediaElement.Position >= _PictureMediaElement.NaturalDuration.TimeSpan)
                    MenuItem_Stop_Click(null, null);
            }
            catch(Exception)
            {
                // 何もしない
            }
            _PictureMediaElement.Play();
        }

        // 動画一時停止
        private void MenuItem_Pause_Click(object sender, RoutedEventArgs e)
        {
            _PictureMediaElement.LoadedBehavior = MediaState.Manual;
            _PictureMediaElement.Pause();
        }

        // 動画停止
        private void MenuItem_Stop_Click(object sender, RoutedEventArgs e)
        {
            _PictureMediaElement.LoadedBehavior = MediaState.Manual;
            _PictureMediaElement.Stop();
            // Stop が再度 Play しても効かないうえに，Slider の位置フィードバック指定も無効になる問題の SW回避
            _PictureMediaElement.Position = new TimeSpan(0);
        }
        #endregion

        #region 表示モードの変更
        /// <summary>
        /// 写真表示.
        /// </summary>
        public void LoadPicture(TaskCompletionSource<bool> tcs = null)
        {
            tcs_PictureLoad = tcs;
            var info = (DataContext as VPicturesInformation);
            if (info.IsMovie)   // 動画の場合
            {
                // Both events go to one handler, which tells them apart by routed event name and
                // completes tcs_PictureLoad; nothing completes it before one of them fires.
                _PictureMediaElement.MediaOpened += _PictureMediaElement_MediaOpened;
                _PictureMediaElement.MediaFailed += _PictureMediaElement_MediaOpened;
                _PictureMediaElement.Source = new Uri(info.ImagePath, UriKind.Absolute);
            }
            else    // 静止画像の場合
            {
                WriteableBitmap wb = null;
                try
                {
                    // BitmapCacheOption.OnLoad decodes the whole image before the stream closes,
                    // so the file is not held open; only the first frame is used.
                    using (var fs = new FileStream(info.ImagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        wb = new WriteableBitmap(decoder.Frames[0]);
                        wb.Freeze();
                    }

                    RotateTransform rotate = null;
                    // Orientation 3, 6 and 8 rotate by 180, 90 and 270 degrees; other values show
                    // the bitmap as decoded, and that early return still runs the finally block,
                    // so the task completes.
                    switch (info.Orientation) // 修正必要な写真
                    {
                        case 3:
                            rotate = new RotateTransform(180);    // x・y反転
                            break;
                        case 6:
                            rotate = new RotateTransform(90);
                            break;
                        case 8:
                            rotate = new RotateTransform(270);
                            break;
                        default:
                            _PictureImage.Source = wb;
                            return;
                    }
                    // 写真の方向修正
                    var transformedBitmap = new TransformedBitmap();
                    transformedBitmap.BeginInit();
                    transformedBitmap.Source = wb;
                    transformedBitmap.Transform = rotate;
                    transformedBitmap.EndInit();
                    transformedBitmap.Freeze();

                    _PictureImage.Source = transformedBitmap;
                }
                catch (Exception)
                {
                    // Any read or decode failure leaves no image, which reports false to the
                    // waiting task.
                    _PictureImage.Source = null;
                }
                finally
                {
                    tcs_PictureLoad?.TrySetResult(_PictureImage.Source != null);
                }
            }
        }
        private void _PictureMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Both subscriptions are removed whichever event arrived, so the task completes once
            // and a later LoadPicture does not stack a second handler.
            _PictureMediaElement.MediaOpened -= _PictureMediaElement_MediaOpened;
            _PictureMediaElement.MediaFailed -= _PictureMediaElement_MediaOpened;
            bool res;
            if (e.RoutedEvent.Name == "MediaOpened")
                res = true;
            else
            {
                _PictureMediaElement.Source = null;
                res = false;
            }
            tcs_PictureLoad?.TrySetResult(res);
        }
        #endregion

        #region 情報更新
        /// <summary>
        /// Copies changed names into the bound data and returns true, also when nothing changed;
        /// returns false without changes when orientation differs, since rotation is applied only
        /// while LoadPicture builds the image.
        /// </summary>
        public bool UpdateInfo(VPicturesInformation new_info)
        {
            var info = DataContext as VPicturesInformation;
            if (info.Orientation != new_info.Orientation)   // 写真の回転状態の変更の場合
                return false;
            if (info.FamilyName != new_info.FamilyName
                || info.FirstName != new_info.FirstName)    // ラベル名変更の場合
            {
                info.FamilyName = new_info.FamilyName;
                info.FirstName = new_info.FirstName;
                info._FullName = new_info._FullName;
                info._FullNameEn = new_info._FullNameEn;
                MultiBindingExpression be = BindingOperations.GetMultiBindingExpression(this.TextBlockFullName, TextBlock.TextProperty);
                be.UpdateTarget();
            }
            return true;
        }
        #endregion

        #region ○/×
        /// <summary>
        /// The model is set before the toggle, so ButtonMark_Checked finds the values equal and
        /// writes nothing to the database.
        /// </summary>
        public void UpdateMark(bool ismarked)
        {
            var info = DataContext as VPicturesInformation;
            info.IsMarked = ismarked;
            ButtonMark.IsChecked = ismarked;
        }
        private void ButtonMark_Checked(object sender, RoutedEventArgs e)
        {
            var tb = sender as ToggleButton;
            var ismarked = (bool)(tb.IsChecked);
            var info = (DataContext as VPicturesInformation);
            if (info.IsMarked != ismarked)  // 変更対象が存在した場合
            {
                LinqDBAccess dba = new LinqDBAccess();
                dba.cbfunc = (ctx) =>
                {
                    // Loads the one non-deleted row with this Id; Single throws if there is none
                    // or more than one.
                    var queryExpr = from t in ctx.GetTable<PicturesInformation>()
                                    where 
                                        t.Id == info.Id
                                        && !t.DeletFlag
                                    select t;
                    var item = queryExpr.Single<PicturesInformation>();
                    item.IsMarked = ismarked;
                    ctx.SubmitChanges();
                    return new object();
                };
                // A null result from DoAccess counts as failure; on success the model changes and
                // the owner is told.
                var ret = dba.DoAccess();
                if (ret != null)
                {
                    info.IsMarked = ismarked;
                    OwnerFunc?.Invoke("UpdateMark", info);
                }
                else
                {   // DB更新失敗時の復元
                    // Reverting makes the toggle match the unchanged model, so if this handler
                    // runs for the revert it finds no change and writes nothing.
                    tb.IsChecked = !ismarked;
                }
            }
        }
        #endregion

        #region リンクボタン状態取得/設定
        public bool IsLinked
        {
            set
            {
                ZoomLinkButton.IsChecked = value;
            }
            get
            {
                return ZoomLinkButton.IsChecked == true;
            }
        }

        private void ZoomLinkButton_Checked(object sender, RoutedEventArgs e)
        {
            OwnerFunc?.Invoke("UpdateLinkState", (sender as ToggleButton).IsChecked);
        }
        #endregion

        #endregion


        #region 内部処理
        #region 拡大画像表示
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                OpenPictureWindow();
        }
        private void OpenPictureWindow()
        {
            OwnerFunc?.Invoke("OpenPictureWindow", (DataContext as VPicturesInformation).Id);
        }
        #endregion

        #region 写真の縮小・拡大
        /// <summary>
        /// ズーム倍率レベル（倍率 = 2^(level/5)）
        /// </summary>
        public int ZoomLevel
        {
            // An absolute level becomes a delta, e.g. going from 5 to 8 calls DoZoom(3), which
            // keeps the viewport centre fixed.
            set
            {
                int delta = value - zoom_level;
                DoZoom(delta);
            }
            get
            {
                return zoom_level;
            }
        }

        public int ZoomMin
        {
            get
            {
                return 0;
            }
        }

        public int ZoomMax
        {
            get
            {
                return zoom_max;
            }
        }

        private void SetSliderValueChangedEvent(bool enable)
        {
            // Removing first keeps at most one subscription, however often this is called with
            // true.
            ZoomSilder.ValueChanged -= ZoomSlider_ValueChanged;
            if (enable)
                ZoomSilder.ValueChanged += ZoomSlider_ValueChanged;
        }
        private void ZoomSilder_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached only once the slider has loaded, so its initial value does
            // not query the owner.
            SetSliderValueChangedEvent(true);
        }
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only changes not made through SetZoomSliderValue arrive here; moving from 4 to 6
            // asks the owner about delta 2.
            var arg = new QueryZoomClass
            {
                src = this,
                delta = (int)e.NewValue - (int)e.OldValue
            };
            // A refusal puts the slider back to its old value without raising this handler again.
            if (!(bool)OwnerFunc?.Invoke("QueryZoom", arg))
                SetZoomSliderValue((int)e.OldValue);
        }
        /// <summary>
        /// Payload for the QueryZoom request: the item whose slider moved and the change in zoom
        /// levels.
        /// </summary>
        public class QueryZoomClass
        {
            public PictureItem src;
            public int delta;
            public QueryZoomClass()
            {
                src = null;
                delta = 0;
            }
        }
        private void SetZoomSliderValue(int value)
        {
            SetSliderValueChangedEvent(false);
            ZoomSilder.Value = value;
            SetSliderValueChangedEvent(true);
        }

        private double CalculateZoomMagnification(int level)
        {
            return Math.Pow(2, (double)level / 5.0);
        }

        private void DoZoom(int level_delta)
        {
            DoZoom(level_delta, 0.5 ,0.5);
        }
        /// <summary>
        /// Scales the picture to the new level and scrolls so the picture point under the given
        /// viewport fraction stays under it; ratios of 0.5 keep the centre fixed.
        /// </summary>
        private void DoZoom(int level_delta, double offsetratio_x, double offsetratio_y)
        {
            SetScrollChangedEvent(false);   // イベントの再入防止
            var ppi = _ppi_before;
            zoom_level += level_delta;
            double m = CalculateZoomMagnification(zoom_level);
            PictureImageScaleTransform.ScaleX = m;
            PictureImageScaleTransform.ScaleY = m;
            // 表示位置のずれを補正する
            PictureImage.UpdateLayout();
            NormalizePicturePosition(ppi, offsetratio_x, offsetratio_y);
            SetScrollChangedEvent(true);
            // The slider follows the new level without raising ValueChanged, so a zoom set through
            // ZoomLevel is not asked of the owner again.
            SetZoomSliderValue(zoom_level);
        }

        /// <summary>
        /// 写真の表示位置情報
        /// </summary>
        public class PicturePositionInfo
        {
            /// <summary>
            /// Size and Point are structs, so a snapshot holds copies and editing it never moves
            /// the viewer.
            /// </summary>
            public Size Viewport;
            public Size Extent;
            public Point Offset;
        }

        /// <summary>
        /// 写真の表示情報を取得する
        /// </summary>
        /// <returns>写真の表示情報</returns>
        private PicturePositionInfo GetPicturePositionInfo()
        {
            return new PicturePositionInfo()
            {
                Viewport = new Size()   // 表示項目の領域
                {
                    Width = PictureScrollViewer.ViewportWidth,
                    Height = PictureScrollViewer.ViewportHeight,
                },
                Extent = new Size()     // 描画領域
                {
                    Width = PictureScrollViewer.ExtentWidth,
                    Height = PictureScrollViewer.ExtentHeight,
                },
                Offset = new Point()    // 表示位置
                {
                    X = PictureScrollViewer.HorizontalOffset,
                    Y = PictureScrollViewer.VerticalOffset
                }
            };
        }

        private void PictureScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Extent may still be zero here; ScrollChanged fills it in once layout sizes the
            // content, and that handler is attached only now because it writes into this snapshot.
            _ppi_before = GetPicturePositionInfo();
            SetScrollChangedEvent(true);
        }

        private void NormalizePicturePosition(PicturePositionInfo ppi_before)
        {
            NormalizePicturePosition(ppi_before, 0.5, 0.5);
        }

        private void NormalizePicturePosition(PicturePositionInfo ppi_before, double offsetratio_x, double offsetratio_y)
        {
            // Maps the point under the viewport fraction from the old extent to the new one and
            // scrolls so it sits under the same fraction; a zero extent would divide by zero, so
            // nothing happens then.
            var ppi = GetPicturePositionInfo();
            if (ppi_before == null || ppi_before.Extent.Width == 0 || ppi_before.Extent.Height == 0 ||
                ppi.Extent.Width == 0 || ppi.Extent.Height == 0)
                return;

            double vx = ppi_before.Offset.X + ppi_before.Viewport.Width * offsetratio_x;
            double vy = ppi_before.Offset.Y + ppi_before.Viewport.Height * offsetratio_y;
            // Example with ratio 0.5: offset (100,50), viewport 200x100 and extent 400x200 give
            // point (200,100); extent 800x400 moves it to (400,200), so the new offset is
            // (300,150).
            double vx2 = vx * ppi.Extent.Width / ppi_before.Extent.Width;
            double vy2 = vy * ppi.Extent.Height / ppi_before.Extent.Height;
            double x = vx2 - ppi.Viewport.Width * offsetratio_x;
            double y = vy2 - ppi.Viewport.Height * offsetratio_y;
            // Clamps to the scrollable range; when the viewport exceeds the extent the upper bound
            // is negative and the Max below gives 0.
            x = Math.Min(x, ppi.Extent.Width - ppi.Viewport.Width);
            y = Math.Min(y, ppi.Extent.Height - ppi.Viewport.Height);
            x = Math.Max(x, 0);
            y = Math.Max(y, 0);

            PictureScrollViewer.ScrollToHorizontalOffset(x);
            PictureScrollViewer.ScrollToVerticalOffset(y);

            // ScrollChanged is detached during zoom and resize, so the new snapshot is stored here
            // with the offsets just requested.
            _ppi_before = ppi;
            _ppi_before.Offset.X = x;
            _ppi_before.Offset.Y = y;
        }
        #endregion

        #region PictureScrollViewer 内でS表示サイズが変更された場合
        /// <summary>
        /// PictureScrollViewer内でサイズが変更された場合
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">内容物</param>
        private void PictureScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext == null || _ppi_before == null)
                return;
            SetScrollChangedEvent(false);   // イベントの再入防止
            var ppi = _ppi_before;
            PictureImage.UpdateLayout();
            // Recentres after a resize: the middle of what was shown stays in the middle, measured
            // from the snapshot taken before the size changed.
            NormalizePicturePosition(ppi);
            SetScrollChangedEvent(true);
        }
        #endregion

        #region 写真のスクロール
        private void SetScrollChangedEvent(bool enable)
        {
            PictureScrollViewer.ScrollChanged -= PictureScrollViewer_ScrollChanged;
            if (enable)
                PictureScrollViewer.ScrollChanged += PictureScrollViewer_ScrollChanged;
        }

        // スクロールが変更された
        private void PictureScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            // Fills in an extent that was still zero when the snapshot was taken, so
            // NormalizePicturePosition can later divide by it.
            if (_ppi_before.Extent.Width == 0 && e.ExtentWidth != 0)
                _ppi_before.Extent.Width = e.ExtentWidth;
            if (_ppi_before.Extent.Height == 0 && e.ExtentHeight != 0)
                _ppi_before.Extent.Height = e.ExtentHeight;
            // Only pure scrolls update the stored offset; changes caused by resizing or rescaling
            // are left out, so the snapshot keeps describing the earlier view.
            if (e.ViewportWidthChange == 0 && e.ViewportHeightChange == 0 && e.ExtentWidthChange == 0 && e.ExtentHeightChange == 0)
            {
                _ppi_before.Offset.X = e.HorizontalOffset;
                _ppi_before.Offset.Y = e.VerticalOffset;
            }
        }
        #endregion
        #region 写真アイテムをドラッグ＆ドロップで移動

        /// <summary>
        /// 写真アイテムのドラッグ＆ドロップ開始位置を記録
        /// </summary>
        /// <param name="sender">ヘッダ</param>
        /// <param name="e">マウスがクリックされた位置</param>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                _startpoint = e.GetPosition(sender as Border);
        }

        /// <summary>
        /// 写真アイテムをドラッグ＆ドロップで移動中の処理
        /// </summary>
        /// <param name="sender">ヘッダ</param>
        /// <param name="e">マウスの位置</param>
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (_startpoint != null)
            {
                Vector diffpos = e.GetPosition(sender as Border) - (Point)_startpoint;
                // The drag starts once the pointer moves at least the system minimum drag distance
                // on either axis.
                if (Math.Abs(diffpos.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diffpos.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    _startpoint = null;
                    Item.BorderBrush = Item.Resources["ItemBorderBrush_DragDrop"] as SolidColorBrush;   // ドラッグドロップ中の色
                    string markerstring = "PictureItem";
                    OwnerFunc?.Invoke("SetAllowDrop", markerstring);
                    // DoDragDrop blocks until the drop ends, so the lines after it restore drop
                    // permission and border colour; the data format is the marker string and the
                    // data is this item.
                    DragDrop.DoDragDrop(this, new DataObject(markerstring, this), DragDropEffects.Move);
                    OwnerFunc?.Invoke("SetAllowDrop", null);
                    Item.BorderBrush = Item.Resources["ItemBorderBrush_Normal"] as SolidColorBrush;    // 平常色
                }
            }
        }
        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _startpoint = null;
        }
        #endregion

        private void MouseScroll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the pointer relative to PictureScrollViewer, shows the move cursor and
            // attaches move and up handlers for this drag only; capture keeps those events coming
            // when the pointer leaves the element.
            FrameworkElement s = sender as FrameworkElement;
            _scrollmousedown = true;
            _scrollmousepoint = e.GetPosition(PictureScrollViewer);
            s.Cursor = (Resources["tool_move_cur"] as FrameworkElement).Cursor;
            s.MouseLeftButtonUp += new MouseButtonEventHandler(MouseScroll_MouseLeftButtonUp);
            s.MouseMove += new MouseEventHandler(MouseScroll_MouseMove);
            s.CaptureMouse();
        }
        private void MouseScroll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement s = sender as FrameworkElement;
            _scrollmousedown = false;
            s.Cursor = null;
            s.MouseLeftButtonUp -= new MouseButtonEventHandler(MouseScroll_MouseLeftButtonUp);
            s.MouseMove -= new MouseEventHandler(MouseScroll_MouseMove);
            s.ReleaseMouseCapture();
        }
        private void MouseScroll_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (!_scrollmousedown)
                return;

            Point p = e.GetPosition(PictureScrollViewer);
            // The delta is since the previous move, not since the press: moving from (10,10) to
            // (14,7) gives (4,-3).
            Vector delta = p - _scrollmousepoint;

            var arg = new QueryScrollClass
            {
                src = this,
                delta = delta
            };
            // The owner decides whether this item scrolls; the stored point moves on either way,
            // so a refused move is not applied later.
            if ((bool)OwnerFunc?.Invoke("QueryScroll", arg))
                DoScroll(delta);
            _scrollmousepoint = p;
        }

        public class QueryScrollClass
        {
            public PictureItem src;
            public Vector delta;
            public QueryScrollClass()
            {
                src = null;
                delta = new Vector();
            }
        }

        /// <summary>
        /// Scrolls opposite to the pointer delta from the stored offset, so the picture follows the
        /// pointer: delta (4,-3) from offset (100,50) requests (96,53).
        /// </summary>
        public void DoScroll(Vector delta)
        {
            PicturePositionInfo ppi = _ppi_before;
            PictureScrollViewer.ScrollToHorizontalOffset(ppi.Offset.X - delta.X);
            PictureScrollViewer.ScrollToVerticalOffset(ppi.Offset.Y - delta.Y);
        }

        /// <summary>
        /// True when the offset DoScroll would request stays in range on both axes; an offset of
        /// exactly 0 passes even if the viewport exceeds the extent. Offset (0,0) with delta (5,0)
        /// gives h = -5, so false.
        /// </summary>
        public bool CanScroll(Vector delta)
        {
            PicturePositionInfo ppi = _ppi_before;
            double h = ppi.Offset.X - delta.X;
            double v = ppi.Offset.Y - delta.Y;
            return h >= 0 && v >= 0 && (h == 0 || ppi.Viewport.Width + h <= ppi.Extent.Width) && (v == 0 || ppi.Viewport.Height + v <= ppi.Extent.Height);
        }

        internal class PrintInfo
        {
            public string FullName;
            public string CaptureDate;
            public PicturePositionInfo PicturePositionInfo;
            public ImageSource ImageSource;
        }

        internal PrintInfo GetPrintInfo()
        {
            // 写真部分のImageSourceビットマップをコピーする（動作が異常に鈍くなるのを回避）
            ImageSource src;
            var info = DataContext as VPicturesInformation;
            if (info.IsMovie)   // 動画の場合
            {
                // PictureMediaElement からビジュアルを生成
                var me = _PictureMediaElement;
                Size pagesize;
                // Orientations 6 and 8 swap width and height, so a 1920x1080 video with
                // orientation 6 gives a 1080x1920 page.
                switch (info.Orientation)
                {
                    case 6:     // 写真の方向が 90°回転
                    case 8:     // 写真の方向が 270°回転
                        pagesize = new Size(me.NaturalVideoHeight, me.NaturalVideoWidth);
                        break;
                    default:
                        pagesize = new Size(me.NaturalVideoWidth, me.NaturalVideoHeight);
                        break;
                }
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    // Paints the element's current look through a VisualBrush, so the frame shown
                    // now is what gets captured.
                    context.DrawRectangle(new VisualBrush(me), null, new Rect(pagesize));
                }
                // PictureMediaElement からビットマップを生成
                RenderTargetBitmap renderer = new RenderTargetBitmap((int)pagesize.Width, (int)pagesize.Height, 96.0, 96.0, PixelFormats.Pbgra32);
                renderer.Render(visual);
                // PictureMediaElement からビットマップをコピーして転送
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(renderer));
                using (var ms = new MemoryStream())
                {
                    enc.Save(ms);
                    // The stream is rewound before decoding, and OnLoad decodes everything before
                    // it is disposed; the frozen result no longer depends on the renderer.
                    ms.Seek(0, SeekOrigin.Begin);
                    var decorder = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    var wb = new WriteableBitmap(decorder.Frames[0]);
                    wb.Freeze();
                    src = wb;
                }
            }
            else
            {
                src = _PictureImage.Source;
            }
            return new PrintInfo
            {
                FullName = TextBlockFullName.Text,
                CaptureDate = TextBlockCaptureDate.Text,
                PicturePositionInfo = GetPicturePositionInfo(),
                ImageSource = src
            };
        }
        #endregion
    }
}
