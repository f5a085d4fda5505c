/*
 * Holds helper types for MainWindow and its list views: nested classes that refresh one picture's
 * thumbnail and write a new orientation to the database, enums for inter-process tab requests,
 * reload flags and trash queries, and WPF helpers (a calendar template selector, a gender
 * radio-button converter, an age validation rule, a tab data context and a drag-capable list box).
 * In ListBoxEx, a single press on an already-selected item defers the selection change and records
 * a start point. Moving past the system drag distance then collects the ids of every selected item
 * and notifies the window through an Action stored in a named element's Tag. It then starts a copy
 * drag-drop and sends null to that Action once the drag ends.
 */
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using static DORDARIO.DzIMAGE.DzImageViewer.Models.LinqDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 一覧内の対象画像のサムネイルを再表示するための情報
        /// </summary>
        private sealed partial class ThumbnailRefreshState
        {
            /// <summary>
            /// 一覧から対象画像の項目を探し、サムネイル画像のバインディングを更新する
            /// </summary>
            internal void RefreshThumbnail(object state)
            {
                // Gets the data area list box through Owner; when there is none, item stays null
                // and the method returns without doing anything.
                ItemContainerGenerator generator = Owner.FindDataAreaListBox()?.ItemContainerGenerator;
                // Takes the first item whose Id equals PictureId, using MatchesPictureId as the
                // predicate.
                IDataAreaInfoContent item = generator != null
                    ? generator.Items.OfType<IDataAreaInfoContent>().FirstOrDefault(MatchesPictureId)
                    : null;
                if (item == null) return;

                // ContainerFromItem gives null when no container has been generated for the item,
                // and the null-conditional chain below then skips the refresh.
                var container = generator.ContainerFromItem(item) as ListBoxEx.ListBoxItemEx;
                // Finds the ContentPresenter by name inside the item template, then the Image
                // named "ThumbnailImage" inside its ContentTemplate, so both names must match the
                // XAML.
                var presenter = container?.Template.FindName("ListBoxItemContentPresenter", container) as ContentPresenter;
                var thumbnail = presenter?.ContentTemplate.FindName("ThumbnailImage", presenter) as Image;
                // UpdateTarget re-reads the binding source into Image.Source, which reloads the
                // thumbnail without changing the bound value.
                if (thumbnail != null)
                    BindingOperations.GetBindingExpressionBase(thumbnail, Image.SourceProperty)?.UpdateTarget();
            }

            internal bool MatchesPictureId(IDataAreaInfoContent content) => content.Id == PictureId;
        }

        /// <summary>
        /// 画像の向きを DB へ反映する
        /// </summary>
        private sealed class OrientationUpdater
        {
            /// <summary>
            /// New orientation value, written unchanged into the Orientation column, including
            /// null.
            /// </summary>
            public int? ori_new;
            public ThumbnailRefreshState Context;

            /// <summary>
            /// Single requires exactly one non-deleted row with Context.PictureId, otherwise it
            /// throws before anything is submitted.
            /// </summary>
            internal object UpdateOrientation(CustomDataContext ctx)
            {
                ctx.GetTable<PicturesInformation>()
                    .Where(t => t.Id == Context.PictureId && !t.DeletFlag)
                    .Single().Orientation = ori_new;
                // The changed Orientation is only written to the database when SubmitChanges runs.
                ctx.SubmitChanges();
                // The returned object carries no data and only satisfies the object return type.
                return new object();
            }
        }

        // プロセス間通信から送られてくる処理の種類。
        private enum IpcOpenTabMode
        {
            never = 0,
            startup,
            always,
        }
        // プロセス間通信から送られてくるタブを開くときの情報の種類
        private enum IpcTabInfoKind
        {
            patientid = 0,
            date,
        }

        // 情報を再取得するときのフラグ
        [Flags]
        private enum ReloadWindowFlag
        {
            /// <summary>
            /// Each value is a distinct power of two, so flags combine with bitwise OR, e.g.
            /// UserList | TabData = 5.
            /// </summary>
            UserList = 1,                   // ユーザ一覧
            CalenderList = 2,               // データのある日一覧
            TabData = 4,                    // タブの内容
            CloseNonExistentUserTab = 8,    // 存在しないユーザのタブを削除するか
            TrashTab = 16,                  // ゴミ箱タブの内容
            ClearUserListNameFilter = 32,   // ユーザ一覧フィルタテキストをクリアするか
            ResetCategoryDetermineWindow = 64,  // 分類決定画面のキャッシュを破棄するか
            UserCalenderSubList = 128,      // ユーザ・日付一覧の下位リスト
            /// <summary>
            /// RefreshListData = 1|2|4|8|16 = 31, and Refresh = 31|128 = 159. Neither includes
            /// ClearUserListNameFilter (32) or ResetCategoryDetermineWindow (64), so those must be
            /// added explicitly.
            /// </summary>
            RefreshListData = UserList | CalenderList | TabData | CloseNonExistentUserTab | TrashTab,
            Refresh = RefreshListData | UserCalenderSubList,
        }


        // くず箱画像の取得方法
        private enum enum_trashtype
        {
            /// <summary>
            /// Numbering starts at 1, so the default value 0 is not a named member.
            /// </summary>
            TrashDate = 1,
            CaptureDate = 2,
            PatientId = 3,
        };
    }

    /// <summary>
    /// CalenderList の項目の種類（年 / 月 / 日）に応じて
    /// テンプレートを選択する
    /// </summary>
    public class ListAreaDataGridCell_Calender_TemplateSelector : DataTemplateSelector
    {
        public DataTemplate dt_year { get; set; }
        public DataTemplate dt_month { get; set; }
        public DataTemplate dt_day { get; set; }
        public DataTemplate dt_unknown { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast, so an item of another type throws InvalidCastException. A null item
            // gives a null key and falls to the default branch.
            var VDatesPictureStatus = (VDatesPictureStatus)item;

            // Key 1 selects the year template, 2 the month, 3 the day and 0 the unknown one. Any
            // other key, or null, returns null.
            switch (VDatesPictureStatus?.TemplateSelectKey)
            {
                case 1: return dt_year;

                case 2: return dt_month;

                case 3: return dt_day;

                case 0: return dt_unknown;

                default: return null;
            }
        }
    }

    /// <summary>
    /// 性別のラジオボタンのバインド用変換器
    /// </summary>
    public class GenderRadioButtonConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// 性別の値を bool に変換（バインド元 -> XAML）
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value means no gender is set. The parameter is the numeric gender of the
            // radio button being bound, given as a string.
            int? genderDotNet = (int?)value;
            string genderOleDb = (string)parameter;

            // parameter が null の場合は「指定なし」のラジオボタン扱い
            if (genderOleDb == null) return !genderDotNet.HasValue;

            // For example, parameter "1" with value 1 gives true. Any parsed number compared with
            // a null value gives false.
            return int.Parse(genderOleDb) == genderDotNet;
        }

        /// <summary>
        /// bool を性別の値に変換（XAML -> バインド元）
        /// </summary>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // false の場合はラジオボタンが選ばれていないので何もしない
            if (!(bool)value) return Binding.DoNothing;

            // Runs only for the button that became checked: a null parameter writes null,
            // otherwise the parsed number, e.g. "2" becomes 2.
            string genderOleDb = (string)parameter;
            return (genderOleDb != null) ? int.Parse(genderOleDb) : (int?)null;
        }
    }

    /// <summary>
    /// 年齢テキストボックスの入力チェック
    /// </summary>
    public class AgeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string age = (string)value;

            // 空文字
            if (age.Length == 0) return ValidationResult.ValidResult;

            // 数字以外の文字
            if (new Regex(@"[^0-9]").IsMatch(age)) return new ValidationResult(false, null);

            // 0で始まる
            if (new Regex(@"^0[0-9]").IsMatch(age)) return new ValidationResult(false, null);

            // Only digit strings without a leading zero pass: "12" passes, "0" passes because the
            // zero pattern needs a following digit, "05" fails and "1a" fails.
            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// PatientInfoEdit で使う患者情報テキストボックスのソース変換器
    /// 空文字が入力された場合に null とする
    /// </summary>
    public class TextBoxTextConvertBackConverter : Models.ModelUtils.EmptyStringToNullConvertBackConverter
    {
    }

    /// <summary>
    /// DataArea に登録する DataContext
    /// </summary>
    public class DataAreaInfo
    {
        /// <summary>
        /// DataAreaInfo の種類
        /// </summary>
        public int Kind { get; set; }

        /// <summary>
        /// 【必ず実装】
        /// DataAreaInfo を決定するための値
        ///     Kind=User の場合は PatientId
        ///     Kind=Calender の場合は yyyyMMdd 形式の日付
        /// </summary>
        public string Identifier { get; set; } = null;

        /// <summary>
        /// 【必ず実装】
        /// 再読込処理で追加データが必要になる情報を設定
        /// </summary>
        public object AddData { get; set; } = null;

        /// <summary>
        /// 【必ず実装】
        /// StackTabItem のヘッダー部分に表示されるタイトル
        /// </summary>
        public string TabTitle { get; set; }

        /// <summary>
        /// StackTabItem へマウスカーソルを持って行った場合に
        /// 表示されるツールチップ
        /// </summary>
        public string TabToolTip { get; set; }

        /// <summary>
        /// ComponentDataArea の上部に表示されるタイトル
        /// </summary>
        public string ContentTitle { get; set; }

        /// <summary>
        /// ComponentDataArea の上部に表示される補助情報
        /// DataArea.ItemsSource の状態を載せる事を想定
        /// </summary>
        public string ContentSubTitle { get; set; }

        /// <summary>
        /// 【必ず実装】
        /// ComponentDataArea のItemSource
        /// ただし、ゴミ箱タブは　ComponentDataAreaEx のItemsSource をセットする
        /// </summary>
        public object Content { get; set; }

        // Listbox の ItemTemplate で使用するテンプレートの種類
        public int ItemTemplateType { get; set; } = 0;
    }

    /// <summary>
    /// DataArea と DataAreaEx のリストボックスで使う ListBoxItem
    /// の選択処理を調整し、選択済みの項目をドラッグできるようにしたクラスです。
    /// </summary>
    public class ListBoxEx : System.Windows.Controls.ListBox
    {
        /// <summary>
        /// Every item gets a ListBoxItemEx, so the mouse overrides below apply to all rows.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItemEx();
        }
        public class ListBoxItemEx : System.Windows.Controls.ListBoxItem
        {
            protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
            {
                // With Shift or Ctrl held, the normal multi-select handling runs at once and no
                // selection is deferred.
                if (Keyboard.IsKeyDown(Key.LeftShift)
                    || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl)
                    || Keyboard.IsKeyDown(Key.RightCtrl))
                    base.OnMouseLeftButtonDown(e);
                // ドラッグ開始の原因になる場合に選択を抑止
                else if (e.ClickCount == 1 && IsSelected)
                    _deferSelection = true;
                else
                    base.OnMouseLeftButtonDown(e);

                // Checked after the base handler may have changed the selection. A start point is
                // kept only for a single click on an item that is now selected.
                if (e.ClickCount == 1 && IsSelected)
                    _startpoint = e.GetPosition(this);
                else
                    _startpoint = null;
            }

            /// <summary>
            /// ドラッグ開始条件 - 開始点を控える項目
            /// </summary>
            private bool _deferSelection = false;
            /// <summary>
            /// Press position in item coordinates. Null means no drag is pending.
            /// </summary>
            private System.Windows.Point? _startpoint = null;

            /// <summary>
            /// While a start point exists, the base OnMouseMove is not called.
            /// </summary>
            protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
            {
                // ドラッグ開始条件
                // 開始点が記録されていること
                if (_startpoint is System.Windows.Point point)
                {
                    // Offset from the press point. A drag starts once either axis reaches the
                    // system minimum drag distance.
                    Vector diff = e.GetPosition(this) - point;
                    if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Cleared before the drag starts, so mouse moves during DoDragDrop cannot
                        // start a second drag.
                        _startpoint = null;

                        // 親の ListBoxEx の選択中の項目から画像IDの一覧を作る
                        DependencyObject listBoxEx = this;
                        // Walks up visual parents until the type is exactly ListBoxEx.
                        while (listBoxEx.GetType() != typeof(ListBoxEx))
                            listBoxEx = VisualTreeHelper.GetParent(listBoxEx);

                        // Carries the ids of all selected items, not just the one under the mouse.
                        var PictureIdList = (listBoxEx as ListBoxEx).SelectedItems
                                            .OfType<IDataAreaInfoContent>()
                                            .Select(x => x.Id)
                                            .ToList();

                        // ドラッグデータの形式
                        string format = "PictureIds";

                        // くず箱の項目は別の形式
                        if (Content?.GetType() == typeof(VPicturesInformation_Trash))
                            format = "PictureIds_Trash";

                        // ListItem 上位の MainWindow
                        DependencyObject window = listBoxEx;
                        // Walks further up to the hosting Window, whose named element supplies the
                        // notification Action.
                        while (window as Window == null)
                            window = VisualTreeHelper.GetParent(window);

                        // ドラッグの開始・終了をウィンドウへ通知する処理
                        Action<string> start_stop = ((window as Window).FindName("FrameworkElementListboxItemAllowDrop") as FrameworkElement).Tag as Action<string>;
                        // The window's Action receives the format when the drag starts, and null
                        // when it ends.
                        start_stop(format);

                        // The id list is stored under the format name, so drop targets can tell
                        // normal pictures from trash items.
                        DataObject data = new DataObject(format, PictureIdList);

                        // File paths are attached only for normal pictures. Trash items carry ids
                        // only.
                        if (format == "PictureIds")
                        {
                            try
                            {
                                // 各画像のファイルパスをドロップリストに追加する
                                StringCollection fileNameCollection = new StringCollection();
                                // Reads col_file_physical_name from tbl_pictures_information by
                                // id. The arguments are cleared on each pass so only one @id is
                                // bound.
                                SimpleDBReader reader = new SimpleDBReader();
                                reader.tablename = "tbl_pictures_information";
                                reader.fields.Add("col_file_physical_name");
                                reader.where.format = "id = @id";

                                foreach (int uid in PictureIdList)
                                {
                                    // 対象の行を取得
                                    reader.where.args.Clear();
                                    reader.where.args.Add("@id", uid);
                                    var dt = reader.DoRead();
                                    // Takes the first column of the first row and joins it to
                                    // ImageFileDir to form the full file path.
                                    var physicalName = dt.Rows[0][0] as string;

                                    fileNameCollection.Add(
                                        System.IO.Path.Combine(AppSettings.Default.ImageFileDir, physicalName));
                                }

                                // The file drop list lets drop targets that accept files receive
                                // the image files as well as the ids.
                                data.SetFileDropList(fileNameCollection);
                            }
                            catch
                            {
                                // パスが取得できない場合はファイル一覧を付けない
                            }
                        }


                        // DoDragDrop blocks until the drop completes or is cancelled, and offers
                        // only the Copy effect.
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                        // Reached after DoDragDrop returns, whether the drop happened or was
                        // cancelled.
                        start_stop(null);

                    }
                }
                else base.OnMouseMove(e);
            }

            protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
            {
                // A selection deferred on mouse down is applied now by running the base down
                // handler, so a click on a selected item that did not become a drag still selects
                // normally.
                if (_deferSelection)
                {
                    // The finally block resets the flag even if the base handler throws.
                    try { base.OnMouseLeftButtonDown(e); }
                    finally { _deferSelection = false; }
                }

                // ドラッグ開始点を解除
                _startpoint = null;
                // Runs after the start point is cleared, so a later move does not start a drag.
                base.OnMouseLeftButtonUp(e);
            }

            protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
            {
                // 保留中の選択とドラッグ開始点を解除
                _deferSelection = false;
                // Leaving the item drops the pending selection and drag, so a button release over
                // another item does not apply them here.
                _startpoint = null;
                base.OnMouseLeave(e);
            }

        }
    }
}
