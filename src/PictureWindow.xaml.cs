/*
 * Shows one picture at a time, enlarged, from a list of ids, with previous and next buttons.
 * ShowPictures sets the list and calls ReloadPicture, which reads the current row from the picture
 * view and puts a new PictureItem into PictureItemParent. Rows deleted in the meantime are dropped
 * from the list. Requests from the PictureItem go to ThisFunc, which handles zoom and scroll here
 * and forwards opening and mark updates to OwnerFunc, the same callback used for rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PictureWindow.xaml の相互作用ロジック (1画像の拡大表示)
    /// </summary>
    public partial class PictureWindow : Window
    {
        // "RotateImage" の引数
        public class RotateImagesArgsClass
        {
            public List<int> pic_ids;
            public int degree;
        }

        #region プロパティ

        /// <summary>
        /// Owner callback taking a command name and an argument. It may be null, since every call
        /// uses ?.Invoke.
        /// </summary>
        public Func<string, object, object> OwnerFunc
        {
            get;
            set;
        } = null;

        #endregion

        // 表示する画像のIDと表示中の位置
        private List<int> _pic_ids = new List<int>();
        /// <summary>
        /// ReloadPicture clamps this index, so Previous and Next can move it out of range before
        /// calling ReloadPicture.
        /// </summary>
        private int _index = 0;

        #region コンストラクタ

        public PictureWindow(Func<string, object, object> OwnerFunc)
        {
            InitializeComponent();

            this.OwnerFunc = OwnerFunc;
        }

        #endregion

        #region 表示

        // 画像を表示する (複数の場合は前へ/次へで切り替え)
        public void ShowPictures(IEnumerable<int> ids)
        {
            _pic_ids = new List<int>(ids);
            _index = 0;
            Show();
            Activate();
            ReloadPicture();
        }

        // 表示中の画像を読み直す (回転・印・患者の変更後) 削除された画像は除き、表示する画像が無くなれば閉じる
        public void ReloadPicture()
        {
            while (_pic_ids.Count > 0)
            {
                // Example: with ids [5, 7, 9] at index 2 and 9 deleted, 9 is removed, the next
                // pass clamps 2 to 1, and 7 is shown as "2 / 2".
                _index = Math.Max(0, Math.Min(_index, _pic_ids.Count - 1));
                int id = _pic_ids[_index];
                var access = new LinqDBAccess();
                access.cbfunc = (LinqDBAccess.CustomDataContext ctx) =>
                {
                    return ctx.GetTable<VPicturesInformation>().Where(t => t.Id == id && !t.DeletFlag).SingleOrDefault();
                };
                var rsl = access.DoAccess() as VPicturesInformation;
                if (rsl != null)
                {
                    // A new PictureItem is made on each reload, bound to the row and wired to
                    // ThisFunc.
                    var item = new PictureItem(ThisFunc);
                    item.DataContext = rsl;
                    PictureItemParent.Child = item;
                    item.LoadPicture();
                    TextBlockPosition.Text = string.Format("{0} / {1}", _index + 1, _pic_ids.Count);
                    ButtonPrevious.IsEnabled = _index > 0;
                    ButtonNext.IsEnabled = _index < _pic_ids.Count - 1;
                    StackPanelNavigation.Visibility = _pic_ids.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                    return;
                }
                _pic_ids.RemoveAt(_index);
            }
            // Reached only when every id has been dropped; the content is cleared and the window
            // closes.
            PictureItemParent.Child = null;
            Close();
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            _index--;
            ReloadPicture();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            _index++;
            ReloadPicture();
        }

        #endregion

        #region 回転

        // Tag: 右回りの角度 (再表示は所有者から ReloadPicture)
        private void ButtonRotate_Click(object sender, RoutedEventArgs e)
        {
            if (_pic_ids.Count == 0) return;
            // Only the picture on screen is sent. The button Tag holds the clockwise angle as an
            // integer string for int.Parse.
            OwnerFunc?.Invoke("RotateImage", new RotateImagesArgsClass { pic_ids = new List<int> { _pic_ids[_index] }, degree = int.Parse((sender as Button).Tag as string) });
        }

        #endregion

        #region PictureItemからのイベント

        private object ThisFunc(String cmd, object arg)
        {
            object result = null;
            switch (cmd)
            {
                case "OpenPictureWindow":
                case "UpdateMark":
                    OwnerFunc?.Invoke(cmd, arg);
                    break;
                case "QueryZoom":
                    var query = arg as PictureItem.QueryZoomClass;
                    // The zoom is applied here by adding delta to the item's ZoomLevel, and the
                    // call answers true.
                    query.src.ZoomLevel += query.delta;
                    result = true;
                    break;
                case "QueryScroll":
                    result = true;
                    break;
            }
            // Commands not listed above answer null.
            return result;
        }

        #endregion
    }
}
