/*
 * Manages a window with a fixed set of picture slots: each child of ItemsUniformGrid is a Border
 * holding one PictureItem, and a slot is empty when that item's DataContext is null. Filled slots
 * are kept packed at the front, so GetItemCount() is also the index of the first empty slot; move,
 * remove and insert all depend on this. PictureItems report back through ThisFunc, and the window
 * reports to its owner through OwnerFunc string commands. Appending, inserting and reloading run
 * under a WaitWindow and load one picture at a time on the UI context. Dragging moves or inserts
 * pictures, linked items zoom and scroll together, and printing lays the filled items out in page
 * grids written as an XPS document, with an optional preview.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public partial class PicturesWindow : System.Windows.Window
    {
        /// <summary>
        /// Created on the first DoPrint and kept, so the printer and settings chosen through the
        /// settings dialog carry over to later prints from this window.
        /// </summary>
        private PrintDialog _pd;

        #region プロパティ

        /// <summary>
        /// Owner callback taking a command name and an argument. This window sends
        /// "HidePicturesWindow", and passes on "OpenPictureWindow" and "UpdateMark" from its items;
        /// while it is null, closing is not intercepted.
        /// </summary>
        public Func<string, object, object> OwnerFunc
        {
            get;
            set;
        } = null;

        #endregion

        // Windowを閉じてよいかのフラグ
        private bool _canclose = false;

        // ドロップ形式の辞書（key: ドロップモード, value: ドロップ形式）
        private Dictionary<DropMode, string> DropDictionary = new Dictionary<DropMode, string>()
        {
            { DropMode.Item,  "PictureItem" },
            { DropMode.Ids,   "PictureIds"  },
        };

        // 印刷時に解説を含める
        private Boolean _include_description = false;

        #region コンストラクタ

        /// <summary>
        /// InitializeComponent must run first, because InitializeItems walks ItemsUniformGrid,
        /// which it builds.
        /// </summary>
        public PicturesWindow()
        {
            InitializeComponent();

            // Connects every PictureItem declared in the markup to ThisFunc, so slots that were
            // never replaced can also send commands.
            InitializeItems(); // 初期化
        }

        #endregion

        #region Windowイベント

        // PicturesWindowを閉じる
        public void Close(bool close)
        {
            // The flag is set before Close so that Window_Closing sees it; Close(false) behaves
            // like the user closing the window, which only hides it while an owner is set.
            _canclose = close;
            this.Close();
        }

        // PicturesWindowが閉じられようとしている
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without permission the close is cancelled and the owner is asked to hide the window,
            // so the window and its loaded items survive for the next time it is shown.
            if (!_canclose && OwnerFunc != null)
            {
                e.Cancel = true;
                OwnerFunc("HidePicturesWindow", null);
            }
        }

        // PictureItemからのイベントを処理
        private object ThisFunc(String cmd, object arg)
        {
            object result = null;
            // Only QueryZoom and QueryScroll produce a result (a Boolean telling the item whether
            // the action may proceed); the other commands and unknown names return null.
            switch (cmd)
            {
                case "Remove":
                    RemoveItem(arg as PictureItem);
                    break;
                case "RemoveAll":
                    RemoveAllItems();
                    break;
                case "OpenPictureWindow":
                    OwnerFunc?.Invoke(cmd, arg);
                    break;
                case "UpdateLinkState":
                    UpdateLinkState();
                    break;
                case "QueryZoom":
                    result = DoZoom(arg as PictureItem.QueryZoomClass);
                    break;
                case "UpdateMark":
                    OwnerFunc?.Invoke(cmd, arg);
                    break;
                case "QueryScroll":
                    result = DoScroll(arg as PictureItem.QueryScrollClass);
                    break;
                case "SetAllowDrop":
                    SetItemParentAllowDrop(arg as String);
                    break;
            }
            return result;
        }

        #endregion

        #region Windowサポート

        // ウィンドウ状態の変更（最小化する際は非表示にする）
        private void Window_StateChanged(object sender, EventArgs e)
        {
            Debug.WriteLine(this.WindowState.ToString());
            // Minimising is turned into hiding: the state is reset to Normal first, so the window
            // does not come back minimised when it is shown again.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
                OwnerFunc?.Invoke("HidePicturesWindow", null);
            }
        }

        // ウィンドウ読み込み
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ウィンドウがあるディスプレイ上に収まらないとき、画面に収める
            var rect = new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height);
            // Working area of the screen that contains the window's rectangle; only the top edge
            // is corrected, moving the window down when it starts above that area.
            var p = System.Windows.Forms.Screen.GetWorkingArea(rect);
            if (this.Top < p.Top) this.Top = p.Top;
        }

        #endregion

        //--------

        // 閲覧表示制御

        #region 初期化

        // 項目の初期化
        private void InitializeItems()
        {
            // Runs over every slot, empty ones included, because the initial items come from the
            // markup and have no callback yet.
            for (int i = 0; i < GetItemMax(); i++)
            {
                GetItemFromIndex(i).OwnerFunc = ThisFunc;
            }
        }

        #endregion

        #region 項目へのアクセス

        // 画像情報の項目数を返します
        private Int32 GetItemMax()
        {
            // Total number of slots, which is the capacity; it does not change at run time here.
            return ItemsUniformGrid.Children.Count;
        }

        // 画像情報が設定された項目数を返します
        private Int32 GetItemCount()
        {
            // Counts only slots whose PictureItem has data. Because filled slots are packed at the
            // front, this number is also the index of the first free slot, and callers use it that
            // way.
            return ItemsUniformGrid.Children.OfType<Border>().Count(o => (o.Child as PictureItem).DataContext != null);
        }

        // 画像情報の親となるBorder（一意）を返します
        private Border GetItemParentFromIndex(int index)
        {
            // Returns null if the child at that index is not a Border.
            return ItemsUniformGrid.Children[index] as Border;
        }

        // 画像情報を返します
        private PictureItem GetItemFromIndex(int index)
        {
            return GetItemParentFromIndex(index).Child as PictureItem;
        }

        // 画像情報の親となるindexを返します
        private Int32 GetIndex(Border border)
        {
            return ItemsUniformGrid.Children.IndexOf(border);
        }

        // 画像情報のindexを返します
        private Int32 GetIndex(PictureItem item)
        {
            // Works only while the item is attached to a slot Border; a detached item yields index
            // -1.
            return GetIndex(item.Parent as Border);
        }

        // 画像情報項目IDをセットします
        private void SetItemInfo(Int32 index, Int32 pic_id, TaskCompletionSource<bool> tcs = null)
        {
            // Looks up the non-deleted row with this id and loads it into the slot at index.
            // Single fails when there is no matching row or more than one, and whatever DoAccess
            // makes of that ends up as rsl.
            var item = GetItemFromIndex(index);
            var access = new LinqDBAccess();
            access.cbfunc = (LinqDBAccess.CustomDataContext ctx) =>
            {
                return ctx.GetTable<VPicturesInformation>().Where(t => t.Id == pic_id && !t.DeletFlag).Single();
            };
            var rsl = access.DoAccess() as VPicturesInformation;
            // The completion source goes to LoadPicture together with the data; only the null
            // branch completes it here (with false), so a waiting loader is not left blocked when
            // no data comes back.
            if (rsl != null)
            {
                item.DataContext = rsl;
                item.LoadPicture(tcs);
            }
            else tcs?.TrySetResult(false);
        }

        // 画像情報をセットします
        private void SetItem(Border parent, PictureItem item)
        {
            // Clears the slot first so that its previous child is detached. The item being placed
            // must already be detached from any other Border, which is why callers use
            // DisconnectItem before SetItem.
            parent.Child = null;
            parent.Child = item;
        }

        // 画像情報を削除します
        private void ClearItem(Border parent)
        {
            // Empties a slot by swapping in a fresh PictureItem wired to ThisFunc instead of
            // resetting the old one, so the old item keeps none of its zoom, link or picture state
            // in the grid.
            SetItem(parent, new PictureItem(ThisFunc));
        }

        // 画像情報を削除します
        private void ClearItem(Int32 index)
        {
            ClearItem(GetItemParentFromIndex(index));
        }

        // 画像情報を削除します
        private void ClearItem(PictureItem target)
        {
            ClearItem(target.Parent as Border);
        }

        // 画像情報を切り離します
        private void DisconnectItem(PictureItem target)
        {
            (target.Parent as Border).Child = null;
        }

        #endregion

        #region プレービューの操作サポート

        // 項目を移動する
        private void MoveItem(Border dst, PictureItem src)
        {
            // Moves src to the slot dst and shifts the items between them by one place to fill the
            // gap. For example, with A,B,C,D, moving B (index 1) onto index 3 gives A,C,D,B; equal
            // indexes do nothing.
            var from_index = ItemsUniformGrid.Children.IndexOf(src.Parent as Border);
            var to_index = ItemsUniformGrid.Children.IndexOf(dst);
            // srcから0へ向けて１つ前と入れ替える
            if (from_index < to_index)
            {
                // srcを切り離す
                DisconnectItem(src);
                // Each step pulls the next item into the slot that was just emptied, so every
                // Border is free before it receives an item.
                for (var index = from_index; index < to_index; index++)
                {
                    // 次のものを取得する
                    var item = GetItemFromIndex(index + 1);
                    // 一つ前へ移動する
                    DisconnectItem(item);
                    Border parent = GetItemParentFromIndex(index);
                    SetItem(parent, item);
                }
                // srcを移動する
                SetItem(dst, src);
            }
            else if (to_index < from_index)
            {
                // srcを切り離す
                DisconnectItem(src);
                // Mirror of the loop above: items are pushed one slot later, starting at the gap
                // left by src and working back towards dst.
                for (var index = from_index; index > to_index; --index)
                {
                    // 前のものを取得する
                    var item = GetItemFromIndex(index - 1);
                    // 一つ次へ移動する
                    DisconnectItem(item);
                    Border parent = GetItemParentFromIndex(index);
                    SetItem(parent, item);
                }
                // srcを移動する
                SetItem(dst, src);
            }
        }

        // 画像情報項目IDを設定します
        public void AppendItems(IEnumerable<Int32> ids)
        {
            // 項目数確認
            if (!CheckItemCount(ids.Count())) return;

            // 待機ウィンドウ表示
            var p = new WaitWindow.WaitParams();
            // Captured on the calling UI thread. The wait function posts each load back to this
            // context and blocks on its completion source, so the ids are loaded one at a time and
            // in order.
            var ctx = SynchronizationContext.Current;
            p.func = o =>
            {
                foreach (var id in ids)
                {
                    var tcs = new TaskCompletionSource<Boolean>();
                    ctx.Post(s =>
                    {
                        // GetItemCount is read when the posted callback runs, so each id goes into
                        // the first free slot, that is, at the end of the filled items.
                        SetItemInfo(GetItemCount(), id, tcs);
                    }, null);
                    // The next id is posted only after SetItemInfo or LoadPicture has completed
                    // this source.
                    tcs.Task.Wait();
                }
                ctx.Post(s =>
                {
                    // Posted after the last load, so the LinkAll button reflects the final set of
                    // items.
                    UpdateLinkState();
                }, null);
                WaitWindow.WaitForPostCompletion(ctx);
                return null;
            };
            WaitWindow.DoWait(p);
        }

        // 画像情報項目IDを挿入します
        public void InsertItems(Border dst, IEnumerable<Int32> ids)
        {
            // 項目数確認
            if (!CheckItemCount(ids.Count())) return;

            // 待機ウィンドウ表示
            var wp = new WaitWindow.WaitParams();
            var ctx = SynchronizationContext.Current;
            wp.func = o =>
            {
                // Runs backwards because each id is appended and then moved to dst, which pushes
                // the ones inserted earlier to the right. For example, inserting [7,8] at index 1
                // of A,B gives A,8,B and then A,7,8,B, which keeps the ids in their given order.
                for (int i = ids.Count() - 1; i >= 0; i--)
                {
                    var tcs = new TaskCompletionSource<Boolean>();
                    ctx.Post(s =>
                    {
                        // 項目の追加
                        SetItemInfo(GetItemCount(), ids.ElementAt(i), tcs);
                    }, null);
                    tcs.Task.Wait();
                    // 項目の移動
                    ctx.Post(s =>
                    {
                        // The move is not waited on, but the next load is posted after it on the
                        // same context. When dst is the first free slot itself, the new item is
                        // already there and MoveItem does nothing.
                        MoveItem(dst, GetItemFromIndex(GetItemCount() - 1));
                    }, null);
                }
                ctx.Post(s =>
                {
                    UpdateLinkState();
                }, null);
                WaitWindow.WaitForPostCompletion(ctx);
                return null;
            };
            WaitWindow.DoWait(wp);
        }

        // 項目数を確認する
        private Boolean CheckItemCount(Int32 count, Boolean dialog = true)
        {
             // Both append and insert are refused as a whole when they would overflow. For
             // example, with 12 slots and 10 filled, adding 3 fails and the message shows the
             // limit of 12.
             if (GetItemCount() + count <= GetItemMax())
                return true;
            else
            {
                if (dialog) MessageBox.Show(string.Format(TextResources.s003_c99_no1002, GetItemMax()), TextResources.s003_c99_no1001, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        // 指定した項目を削除する
        private void RemoveItem(PictureItem item)
        {
            // Moving the item to the last filled slot before clearing it keeps the filled slots
            // packed. For example, removing B from A,B,C gives A,C,empty.
            MoveItem(GetItemParentFromIndex(GetItemCount() - 1), item);
            ClearItem(item);
            UpdateLinkState();
        }

        // 項目をすべて削除する
        private void RemoveAllItems()
        {
            // Clears from the last filled slot back to the first; each slot gets a new empty
            // PictureItem.
            for (int index = GetItemCount() - 1; index >= 0; --index)
            {
                ClearItem(GetItemFromIndex(index));
            }
            UpdateLinkState();
        }

        // 画像情報項目IDを再設定します
        public void ReloadItems(IEnumerable<PictureItem> items)
        {
            // Each item is cleared and loaded again from the database into the same slot.
            if (items.Count() == 0) return;

            // 待機ウィンドウ表示
            var wp = new WaitWindow.WaitParams();
            var ctx = SynchronizationContext.Current;
            wp.func = o =>
            {
                foreach (var item in items)
                {
                    var tcs = new TaskCompletionSource<Boolean>();
                    ctx.Post(s =>
                    {
                        // The index and id are read before ClearItem, because ClearItem replaces
                        // the item in the grid and detaches it from its slot.
                        var idx = GetIndex(item);
                        var id = (item.DataContext as VPicturesInformation).Id;
                        ClearItem(item);
                        SetItemInfo(idx, id, tcs);
                    }, null);
                    tcs.Task.Wait();
                }
                ctx.Post(s =>
                {
                    UpdateLinkState();
                }, null);
                WaitWindow.WaitForPostCompletion(ctx);
                return null;
            };
            WaitWindow.DoWait(wp);
        }

        #endregion

        #region ドラッグ＆ドロップ

        // ドロップモード
        private enum DropMode
        {
            Item,
            Ids,
            Invalid
        }

        // ドラッグ＆ドロップ：ドロップ先に入った時の処理
        private void PictureItemParent_DragEnter(object sender, DragEventArgs e)
        {
            // The mode comes from which registered format the drag data carries; the target is the
            // item the drop would act on.
            var mode = GetDropMode(e.Data);
            var target = GetDropTargetItem(sender as Border, mode);
            switch (mode)
            {
                case DropMode.Item:
                    var src = GetDropData(e.Data, mode) as PictureItem;
                    if (src == null || target == null) return;
                    // An item dragged onto a later slot is marked on that slot's right edge, and
                    // onto an earlier slot on its left edge; hovering over its own slot shows no
                    // marker.
                    switch (Math.Sign(GetIndex(target) - GetIndex(src)))
                    {
                        case -1:
                            SetDropTargetIndicator(target, DropTargetIndicator.Left);
                            break;
                        case 1:
                            SetDropTargetIndicator(target, DropTargetIndicator.Right);
                            break;
                    }
                    break;
                case DropMode.Ids:
                    // An insertion always goes in front of the target, so the marker is on the
                    // left edge.
                    if (target != null) SetDropTargetIndicator(target, DropTargetIndicator.Left);
                    break;
            }
        }

        // ドラッグ＆ドロップ：ドロップ先から離れた時の処理
        private void PictureItemParent_DragLeave(object sender, DragEventArgs e)
        {
            // Hides the marker drawn by DragEnter. SetDropTargetIndicator removes every tagged
            // marker whatever the target is.
            PictureItem target = GetDropTargetItem(sender as Border, GetDropMode(e.Data));
            if (target != null) SetDropTargetIndicator(target, DropTargetIndicator.Hidden);
        }

        // ドラッグ＆ドロップ：ドロップ時の処理
        private void PictureItemParent_Drop(object sender, DragEventArgs e)
        {
            var mode = GetDropMode(e.Data);
            var target = GetDropTargetItem(sender as Border, mode);
            if (target != null)
            {
                SetDropTargetIndicator(target, DropTargetIndicator.Hidden);
                Border parent = target.Parent as Border;
                var data = GetDropData(e.Data, mode);
                if (data == null) return;
                switch (mode)
                {
                    case DropMode.Item:
                        var item = data as PictureItem;
                        // Dropping an item back onto its own slot is ignored.
                        if (!item.Equals(parent.Child)) MoveItem(parent, item);
                        break;
                    case DropMode.Ids:
                        // Insertion shifts the target and everything after it to the right. When
                        // the target is the first free slot, this is an append.
                        InsertItems(parent, data as IEnumerable<Int32>);
                        break;
                }
            }
        }

        // ドロップデータの形式からドロップモードを取得
        private DropMode GetDropMode(IDataObject data)
        {
            // Returns Invalid when the data carries neither registered format.
            if (data == null) return DropMode.Invalid;
            foreach (var mode in DropDictionary.Keys)
            {
                if (data.GetDataPresent(DropDictionary[mode])) return mode;
            }
            return DropMode.Invalid;
        }

        // ドロップ先の項目を取得
        private PictureItem GetDropTargetItem(Border parent, DropMode mode)
        {
            var child = parent.Child as PictureItem;
            // A filled slot is its own target. An empty slot redirects: a moved item goes to the
            // last filled slot (the end of the list), and new ids go to the first free slot.
            if (child.DataContext != null) return child;
            switch (mode)
            {
                case DropMode.Item: return GetItemFromIndex(GetItemCount() - 1);
                case DropMode.Ids:  return GetItemFromIndex(GetItemCount());
            }
            return null;
        }

        // ドロップデータの取得
        private object GetDropData(IDataObject data, DropMode mode)
        {
            if (data == null) return null;
            // Fetches the payload using the format string that DropDictionary gives for this mode.
            return data.GetData(DropDictionary[mode]);
        }

        #endregion

        // 追加・挿入対象であることを許可する
        public void SetItemParentAllowDrop(string format)
        {
            // Drops are turned on for every slot only for one of the two registered formats; any
            // other format turns them off everywhere.
            var res = DropDictionary.ContainsValue(format);
            for (int i = 0; i < GetItemMax(); i++)
            {
                GetItemParentFromIndex(i).AllowDrop = res;
            }
        }

        // 画像情報の更新
        public List<PictureItem> UpdateItems()
        {
            var reList = new List<PictureItem>();
            // Walks from the last filled item backwards, because RemoveItem moves the removed item
            // to the end and shifts only items at later indexes, all of which have already been
            // visited.
            for (int index = GetItemCount() - 1; index >= 0; --index)
            {
                // 選択情報の取得
                var item = GetItemFromIndex(index);
                VPicturesInformation info = item.DataContext as VPicturesInformation;
                // 選択情報の取得
                var access = new LinqDBAccess();
                access.cbfunc = (LinqDBAccess.CustomDataContext ctx) =>
                {
                    return ctx.GetTable<VPicturesInformation>().Where(t => t.Id == info.Id && !t.DeletFlag).Single();
                };
                VPicturesInformation rsl = access.DoAccess() as VPicturesInformation;
                // 情報の更新
                if (rsl == null)
                    RemoveItem(item);
                else if (!item.UpdateInfo(rsl)) reList.Add(item);
            }
            return reList;
        }

        // 画像情報の更新（印設定）
        public void UpdateMark(int pic_id, bool ismarked)
        {
            for (int index = 0; index < GetItemCount(); index++)
            {
                var item = GetItemFromIndex(index);
                VPicturesInformation info = item.DataContext as VPicturesInformation;
                // Touches only items showing this picture whose mark actually differs, so
                // unchanged items are left alone.
                if (info.Id == pic_id && info.IsMarked != ismarked)
                    item.UpdateMark(ismarked);
            }
        }

        #region 表示倍率

        // ボタン：Columns
        private void ButtonColumns_Click(object sender, RoutedEventArgs e)
        {
            // The button's Name is split at '_', and the second part selects the direction, for
            // example "Plus" or "Minus". The slider clamps the new value to its own Minimum and
            // Maximum.
            switch ((sender as Button).Name.Split('_')[1])
            {
                // 項目機能（カラム数）を増やす
                case "Plus":
                    ColumnsSlider.Value += ColumnsSlider.LargeChange;
                    break;
                // 項目機能（カラム数）を減らす
                case "Minus":
                    ColumnsSlider.Value -= ColumnsSlider.LargeChange;
                    break;
            }
        }

        #endregion

        #region リンク機能

        // ボタン：LinkAll
        private RadioButton ButtonLinkAll => (GridButtonAll.Child as Grid).Children.OfType<RadioButton>().First();

        // ボタン：ButtonLinkAll(ON)
        private void ButtonLinkAll_Checked(object sender, RoutedEventArgs e)
        {
            SetLinkState(true);
        }

        // ボタン：ButtonUnlinkAll
        private void ButtonUnlinkAll_Click(object sender, RoutedEventArgs e)
        {
            SetLinkState(false);
            // Unchecks the radio button as well, because a RadioButton cannot be unchecked by
            // clicking it.
            ButtonLinkAll.IsChecked = false;
        }

        // リンク機能をセットする
        private void SetLinkState(bool link)
        {
            // Only filled slots are changed; empty slots keep their own setting until they are
            // replaced.
            for (var index = 0; index < GetItemCount(); index++)
            {
                GetItemFromIndex(index).IsLinked = link;
            }
        }

        // リンク機能を更新する
        private void UpdateLinkState()
        {
            // With no items the link controls are disabled and unchecked. Otherwise LinkAll is
            // shown checked only when every filled item is linked.
            var count = GetItemCount();
            if (count == 0)
            {
                ButtonLinkAll.IsChecked = GridButtonAll.IsEnabled = false;
                return;
            }
            GridButtonAll.IsEnabled = true;
            for (var index = 0; index < count; index++)
            {
                if (!GetItemFromIndex(index).IsLinked)
                {
                    ButtonLinkAll.IsChecked = false;
                    return;
                }
            }
            ButtonLinkAll.IsChecked = true;
        }

        // 「Zoom」の実行と可能の確認
        private Boolean DoZoom(PictureItem.QueryZoomClass query)
        {
            var src = query.src;
            var delta = query.delta;
            // リンクが無効な場合はsrcだけ更新する
            if (!src.IsLinked)
                src.ZoomLevel += delta;
            else
            {
                // 範囲チェックを行ってからZoomさせる
                var list = new List<PictureItem>();
                // All or nothing: the zoom is refused, and no item changes, if any linked item
                // would leave its ZoomMin..ZoomMax range. For example, with delta +1 and one
                // linked item already at its ZoomMax, the result is false.
                for (var i = 0; i < GetItemCount(); i++)
                {
                    var item = GetItemFromIndex(i);
                    if (!item.IsLinked) continue;

                    var level = item.ZoomLevel + delta;
                    if (level < item.ZoomMin || level > item.ZoomMax) return false;
                    list.Add(item);
                }

                // 表示倍率を変更する
                foreach (var item in list)
                {
                    item.ZoomLevel += delta;
                }
            }
            return true;
        }

        // 「Scroll」の実行と可能の確認
        private Boolean DoScroll(PictureItem.QueryScrollClass query)
        {
            var src = query.src;
            var delta = query.delta;
            // リンクしていない場合は他の項目をスクロールしない
            if (!src.IsLinked) return true;

            var list = new List<PictureItem>();
            for (var i = 0; i < GetItemCount(); i++)
            {
                var item = GetItemFromIndex(i);
                if (!item.IsLinked) continue;
                // スクロールの可能を確認する
                if (!item.CanScroll(delta)) return false;
                list.Add(item);
            }

            // スクロールする
            foreach (var item in list)
            {
                // The source passes the check but is not scrolled here; only the other linked
                // items are moved.
                if (object.Equals(item, src)) continue;
                item.DoScroll(delta);
            }
            return true;
        }
        #endregion

        #region 印刷対象領域

        // 印刷対象領域の表示サイズ変更
        private void GridCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawGrid();
        }

        // 印刷対象領域の表示更新
        private void DrawGrid()
        {
            var canvas = GridCanvas;
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            // Nothing is drawn before the canvas has a size.
            if (width == 0 || height == 0) return;

            var max = GetItemMax();
            var col = ItemsUniformGrid.Columns;
            // For example, 12 slots in 5 columns need 3 rows.
            var row = (int)Math.Ceiling((double)max / col); // 切り上げ

            // Clearing the canvas also removes any drop marker that is showing.
            canvas.Children.Clear();

            var brush = new SolidColorBrush(Color.FromRgb(72, 72, 72));
            var bar = new Rectangle()
            {
                Stroke = brush,
                StrokeThickness = 1,
                Width = width,
                Height = height,
            };
            canvas.Children.Add(bar);
            // Draws col-1 vertical and row-1 horizontal dividers inside the outer frame. With 5
            // columns, the vertical lines sit at fifths of the width.
            for (var i = 1; i < col; i++)
            {
                var x = width / col * i;
                var line = new Line()
                {
                    Stroke = brush,
                    StrokeThickness = 1,
                    X1 = x,
                    X2 = x,
                    Y1 = 0,
                    Y2 = height - 1
                };
                canvas.Children.Add(line);
            }
            for (var i = 1; i < row; i++)
            {
                var y = height / row * i;
                var line = new Line()
                {
                    Stroke = brush,
                    StrokeThickness = 1,
                    Y1 = y,
                    Y2 = y,
                    X1 = 0,
                    X2 = width - 1
                };
                canvas.Children.Add(line);
            }
        }

        // ドロップ先を示す線分
        public enum DropTargetIndicator
        {
            Hidden,
            Left,
            Right
        };

        private void SetDropTargetIndicator(PictureItem dst, DropTargetIndicator mode)
        {
            var canvas = GridCanvas;
            // その前に、表示されている線分を削除する
            for (var i = canvas.Children.Count - 1; i >= 0; i--)
            {
                var element = canvas.Children[i] as FrameworkElement;
                if (element == null) continue;
                if (element.Tag as string == "DropTargetIndicator") canvas.Children.RemoveAt(i);
            }
            // 線分を描かない場合はここでリターン
            if (mode == DropTargetIndicator.Hidden) return;

            var max = GetItemMax();
            var col = ItemsUniformGrid.Columns;
            var row = (int)Math.Ceiling((double)max / col); // 切り上げ
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            var index = GetIndex(dst);
            // Cell position of the slot. For example, index 7 with 3 columns gives column 1, row
            // 2; with Right the line goes at two thirds of the width.
            var c = index % col;
            var r = index / col;
            var x = width / col * (mode == DropTargetIndicator.Right ? c + 1 : c);
            var y_s = height / row;
            // The marker is inset 46 units from the top and the bottom of its cell.
            var y1 = y_s * r + 46;
            var y2 = y_s * (r + 1) - 46;
            var line = new Line()
            {
                Tag = "DropTargetIndicator",
                Stroke = new SolidColorBrush(Color.FromRgb(0, 225, 255)),
                StrokeThickness = 4,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                X1 = x,
                X2 = x,
                Y1 = y1,
                Y2 = y2
            };
            canvas.Children.Add(line);
        }
        #endregion

        #region 印刷

        // ボタン：印刷
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            DoPrint();
        }

        // 印刷を実行する
        private void DoPrint()
        {
            if (_pd == null)
            {
                _pd = new PrintDialog();
                // The first print uses the default queue and tries A4 portrait. If the driver
                // rejects these settings, the exception is swallowed and the queue's default
                // ticket stays in effect.
                _pd.PrintQueue = new System.Printing.LocalPrintServer().DefaultPrintQueue;
                _pd.PrintTicket = _pd.PrintQueue.DefaultPrintTicket;
                try
                {
                    _pd.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(System.Printing.PageMediaSizeName.ISOA4);
                    _pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
                }
                catch { }
            }

            var preview = false;

            var msg = new PrintMessageBoxWindow() {
                 PrinterName = _pd.PrintQueue.Name,
                 IncludeDescription = _include_description
            };
            msg.ShowDialog();

            // PRINT prints at once, PREVIEW shows the document first, and SETTING prints after the
            // printer dialog is confirmed. Any other result, or cancelling the printer dialog,
            // ends without printing.
            switch (msg.Result)
            {
                case PrintMessageBoxWindowResult.PRINT:
			        break;
		        case PrintMessageBoxWindowResult.PREVIEW:
                    preview = true;
                    break;
                case PrintMessageBoxWindowResult.SETTING:
                    if (_pd.ShowDialog() != true)
                    {
					    return;
				    }
			        break;
                default:
                    return;
            }

            // Remembered so that the next print dialog starts with the same choice.
            _include_description = msg.IncludeDescription;

            // 待機ウィンドウに印刷処理を行わせつつ待機
            var ctx = SynchronizationContext.Current;
            var p = new WaitWindow.WaitParams();
            p.func = o =>
            {
                bool result = false;
                // Send runs ExecutePrint synchronously on the UI context, where the WPF elements
                // it builds must be created. An exception is logged and leaves result false.
                ctx.Send(state =>
                {
                    try
                    {
                        ExecutePrint(_pd, preview, _include_description);
                        result = true;
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLines(new string[] { "[複数画像印刷]", e.Message});
                    }
                }, null);
                return result;
            };
            // A false result from the wait function shows the print failure message.
            if (!(bool)WaitWindow.DoWait(p))
            {
                MessageBox.Show(TextResources.s002_c99_no0002, TextResources.s002_c99_no0001, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        // 印刷を実行する（印刷実行部）
        private void ExecutePrint(PrintDialog pd, Boolean preview, Boolean include_description)
        {
            PrintQueue print_queue = pd.PrintQueue;
            PrintTicket print_ticket = pd.PrintTicket;
            // Smallest margin allowed on each side, about 37.8 device-independent units.
            double min_margin = 3779.527559055118 / 100;

            var wr = PrintQueue.CreateXpsDocumentWriter(print_queue);
            // 実印刷可能領域の確認
            PageImageableArea area = print_queue.GetPrintCapabilities(print_ticket).PageImageableArea;
            Size size = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
            // Each margin is the larger of the unprintable border the driver reports and
            // min_margin. The right and bottom borders are what remains of the printable size
            // after the imageable area's origin and extent.
            double left = Math.Max(area.OriginWidth, min_margin),
                   right = Math.Max(size.Width - (area.OriginWidth + area.ExtentWidth), min_margin),
                   top = Math.Max(area.OriginHeight, min_margin),
                   bottom = Math.Max(size.Height - (area.OriginHeight + area.ExtentHeight), min_margin);
            // Horizontal margins go on the Viewbox; the vertical ones come from the canvas's top
            // offset and its reduced height.
            var margin = new Thickness(left, 0, right, 0);
            double width = size.Width - (margin.Left + margin.Right);
            double height = size.Height - (top + bottom);
            // 印刷用データの作成
            var doc = new FixedDocument();
            var list = MakePrintPage(include_description);
            foreach (var element in list)
            {
                // Each page grid gets a fixed width and at least the page height. The Viewbox then
                // scales it uniformly to fit width×height, and the canvas clips anything outside.
                var border = new Border()
                {
                    Child = element,
                    Width = width,
                    MinHeight = height
                };
                var viewbox = new Viewbox()
                {
                    Child = border,
                    Width = width,
                    Height = height,
                    Margin = margin
                };
                var canvas = new Canvas()
                {
                    Width = size.Width,
                    Height = height,
                    Margin = new Thickness(0, top, 0, 0),
                    ClipToBounds = true
                };
                canvas.Children.Add(viewbox);
                var fixedpage = new FixedPage
                {
                    Width = size.Width,
                    Height = size.Height
                };
                fixedpage.Children.Add(canvas);
                doc.Pages.Add(new PageContent { Child = fixedpage });
            }
            // 表示確認を行う
            if (preview)
            {
                var dlg = new PrintPreviewWindow(doc);
                // Closing the preview without its Print command cancels the print.
                if (dlg.ShowDialog() != true)
                    return;
            }
            // 印刷する
            wr.Write(doc, print_ticket);
        }

        // 行間の余白を取得するコンバーター
        private class PrintRowMarginConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The top gap between print rows is 1/43 of the page grid's width; for example, a
                // grid 860 wide gets a gap of 20.
                return new Thickness(0, (double)value / 43, 0, 0);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Used only in OneWay bindings, so the reverse conversion is never needed.
                throw new NotSupportedException();
            }
        }

        // 印刷要素の作成
        private FrameworkElement MakePrintImageElement(PictureItem item, Boolean include_description)
        {
            // A null item, used for padding cells, yields an empty PrintInfo and so a blank cell
            // of the same shape.
            var info = item?.GetPrintInfo() ?? new PictureItem.PrintInfo();
            var imageSource = info.ImageSource;
            var border = new Border();
            // The cell's height follows its own width through ImageWidthToHeightConverter.
            border.SetBinding(HeightProperty, new System.Windows.Data.Binding("ActualWidth")
            {
                Source = border,
                Converter = new ImageWidthToHeightConverter(),
                Mode = System.Windows.Data.BindingMode.OneWay
            });
            if (imageSource != null)
            {
                var position = info.PicturePositionInfo;
                double source_scale, width, height;
                // 横長の場合
                if (imageSource.Width >= imageSource.Height)
                {
                    source_scale = Math.Max(position.Extent.Width / position.Viewport.Width, 1); 
                    width = imageSource.Width / source_scale; 
                    height = width * 3 / 4;
                }
                else
                {
                    source_scale = Math.Max(position.Extent.Height / position.Viewport.Height, 1);
                    height = imageSource.Height / source_scale;
                    width = height * 4 / 3;
                }
                // When the image is larger than the frame, the on-screen scroll offset is
                // converted from extent units to image pixels. Otherwise the image is centred, and
                // the negative offset shifts it right or down.
                var offsetX = imageSource.Width >= width ? position.Offset.X * imageSource.Width / position.Extent.Width : (imageSource.Width - width) / 2;
                var offsetY = imageSource.Height >= height ? position.Offset.Y * imageSource.Height / position.Extent.Height : (imageSource.Height - height) / 2;
                var imageCtrl = new Image
                {
                    Width = imageSource.Width,
                    Height = imageSource.Height,
                    Source = imageSource
                };
                Canvas.SetLeft(imageCtrl, - offsetX);
                Canvas.SetTop(imageCtrl, - offsetY);
                var canv = new Canvas();
                canv.Children.Add(imageCtrl);
                var imageBdr = new Border
                {
                    Width = width,
                    Height = height,
                    ClipToBounds = true,
                    Child = canv
                };
                // The Viewbox is bound to the cell's actual size, so the clipped 4:3 frame is
                // scaled to fill the cell.
                var vidbox = new Viewbox
                {
                    Child = imageBdr
                };
                border.Child = vidbox;
                vidbox.SetBinding(WidthProperty, new System.Windows.Data.Binding("ActualWidth")
                {
                    Source = border,
                    Mode = System.Windows.Data.BindingMode.OneWay
                });
                vidbox.SetBinding(HeightProperty, new System.Windows.Data.Binding("ActualHeight")
                {
                    Source = border,
                    Mode = System.Windows.Data.BindingMode.OneWay
                });
            }
            if (!include_description)
                return border;

            var textGr = new Grid();
            textGr.ColumnDefinitions.Add(new ColumnDefinition());
            // The name fills the stretching first column and is cut with an ellipsis; the capture
            // date keeps its natural width in the second column.
            textGr.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = new TextBlock
            {
                Text = info.FullName,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            textGr.Children.Add(title);
            var datetime = new TextBlock
            {
                Text = " " + info.CaptureDate,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(datetime, 1);
            textGr.Children.Add(datetime);
            var grid = new StackPanel();
            grid.Children.Add(textGr);
            grid.Children.Add(border);
            return grid;
        }

        // 印刷ページの作成
        private List<FrameworkElement> MakePrintPage(Boolean include_description)
        {
            var reList = new List<FrameworkElement>();
            var count = GetItemCount();
            var index = 0;
            Grid grid = MakePrintPageGrid();
            // Fills page grids in item order and starts a new grid when AddPrintPageGridChild
            // reports no free cells left.
            for (; ; )
            {
                var element = MakePrintImageElement(GetItemFromIndex(index), include_description);
                var result = AddPrintPageGridChild(grid, element);
                if (++index >= count)
                {
                    // When there is more than one page, the rest of the last page is filled with
                    // blank cells so that its rows fill like those of earlier pages. A single page
                    // is not padded.
                    if (reList.Count > 0)
                    {
                        while (result > 0)
                        {
                            element = MakePrintImageElement(null, include_description);
                            result = AddPrintPageGridChild(grid, element);
                        }
                    }
                    reList.Add(grid);
                    break;
                }
                if (result <= 0)
                {
                    reList.Add(grid);
                    grid = MakePrintPageGrid();
                }
            }
            return reList;
        }

        // 印刷ページの作成
        private Grid MakePrintPageGrid()
        {
            Grid reGrid = new Grid();

            var col = ItemsUniformGrid.Columns;
            // One column prints 2 rows per page, two columns print 3, and more columns print
            // slots/columns rows (integer division). For example, 12 slots in 4 columns gives 3
            // rows.
            var row = col == 1 ? 2 : (col == 2 ? 3 : (GetItemMax() / col));
            // A narrow gap column follows each content column. For example, with 3 columns each
            // gap is 3/41 star against 1 star of content, and the trailing gap is removed, leaving
            // 5 column definitions.
            var gl = new GridLength((double)col / (44 - col), GridUnitType.Star);
            for (var i = 0; i < col; i++)
            {
                reGrid.ColumnDefinitions.Add(new ColumnDefinition());
                reGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = gl });
            }
            reGrid.ColumnDefinitions.RemoveAt(reGrid.ColumnDefinitions.Count - 1);

            for (var i = 0; i < row; i++)
            {
                reGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            return reGrid;
        }

        // 印刷ページにアイテムを追加する
        //   戻り値：アイテムの残Rowスペース
        private int AddPrintPageGridChild(Grid g, FrameworkElement o)
        {
            // Recovers the content column count from the interleaved definitions; for example, 5
            // definitions give 3 columns.
            var col = (g.ColumnDefinitions.Count + 1) / 2;
            var row = g.RowDefinitions.Count;
            var max = col * row;
            var index = g.Children.Count;
            // Returns -1 when the page is already full; a return of 0 means this element took the
            // last free cell.
            if (index >= max) return -1;

            // Content goes only in even column indexes, so the gap columns stay empty.
            Grid.SetColumn(o, index % col * 2);
            Grid.SetRow(o, index / col);
            g.Children.Add(o);

            // Rows after the first get a top margin that scales with the grid width through
            // PrintRowMarginConverter.
            if (Grid.GetRow(o) > 0)
            {
                o.SetBinding(MarginProperty, new System.Windows.Data.Binding("ActualWidth")
                {
                    Source = g,
                    Converter = new PrintRowMarginConverter(),
                    Mode = System.Windows.Data.BindingMode.OneWay
                });
            }

            return max - g.Children.Count;
        }
        #endregion

        #region 印刷確認

        private class PrintPreviewWindow : System.Windows.Window
        {
            public DocumentViewer viewer { get; } = new DocumentViewer();

            public PrintPreviewWindow() : base()
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                Width = 800;
                Title = TextResources.s002_c03_no0001;
                Content = viewer;
                // 印刷時にビューワから選択印刷を可能に
                viewer.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, (o, e) =>
                {
                    DialogResult = true;
                    Close();
                }));
            }

            public PrintPreviewWindow(IDocumentPaginatorSource doc) : this()
            {
                // DocumentViewerに印刷イメージを設定
                viewer.Document = doc;
                // 印刷イメージを１ページに収める
                viewer.FitToMaxPagesAcross(1);
            }
        }

        #endregion

    }
}
