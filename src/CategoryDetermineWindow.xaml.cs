/*
 * Dialog that assigns one category and one part detail to a set of picture rows. The category,
 * part and part-detail masters are loaded once into static caches shared by all instances, until
 * ResetCache clears them. The combo boxes are pre-filled from the first picture's current values.
 * Choosing a part narrows the detail list to that part. On OK, every selected row is updated in
 * one UPDATE through WaitWindow, and the dialog closes only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// CategoryDetermineWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CategoryDetermineWindow : Window
    {
        /// <summary>
        /// Values captured on the UI thread and passed as the WaitWindow argument, so SaveCategory
        /// does not read controls.
        /// </summary>
        private class updateparams
        {
            public CategoryMasters category;
            public PartsDetailMasters partsdetail;
            public string partsname;
        }

        // マスタのキャッシュ (言語変更・マスタ取込後は ResetCache)
        private static List<CategoryMasters> s_categories = null;
        private static List<PartsMasters> s_parts = null;
        private static List<PartsDetailMasters> s_partsdetails = null;

        private List<int> m_ids;
        private bool m_result = false;

        #region コンストラクタ

        public CategoryDetermineWindow(List<int> ids)
        {
            // ids must contain at least one element, because ids[0] is read below.
            m_ids = ids;

            InitializeComponent();

            LoadMasters();
            // Part names are shown in Japanese only when the UI culture is exactly ja-JP; any
            // other culture shows NameEn.
            comboBoxParts.DisplayMemberPath = comboBoxPartsDetail.DisplayMemberPath = IsJapanese ? "Name" : "NameEn";
            comboBoxCategory.ItemsSource = s_categories;
            comboBoxParts.ItemsSource = s_parts;

            // 先頭の画像の分類・部位を選択しておく
            int id = ids[0];
            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (ctx) => ctx.GetTable<PicturesInformation>().Where(t => t.Id == id).SingleOrDefault();
            PicturesInformation info = access.DoAccess() as PicturesInformation;
            // If the first picture is not found, the combo boxes start empty but the dialog still
            // works.
            if (info == null)
                return;
            comboBoxCategory.SelectedItem = s_categories?.FirstOrDefault(t => t.Code == info.CategoryCode);
            PartsDetailMasters detail = s_partsdetails?.FirstOrDefault(t => t.Id == info.PartsDetailId);
            if (detail == null)
                return;
            // Setting the part first fires comboBoxParts_SelectionChanged, which loads that part's
            // details. Only then can the detail be selected.
            comboBoxParts.SelectedItem = s_parts?.FirstOrDefault(t => t.Id == detail.PartsId);
            comboBoxPartsDetail.SelectedItem = detail;
        }

        // 画像の分類と部位を決定する 保存した場合true
        public static bool DoDetermine(List<int> ids)
        {
            CategoryDetermineWindow dlg = new CategoryDetermineWindow(ids);
            dlg.ShowDialog();
            return dlg.m_result;
        }

        // マスタのキャッシュを破棄する (MainWindow: ReloadWindowFlag.ResetCategoryDetermineWindow)
        public static void ResetCache()
        {
            s_categories = null;
            s_parts = null;
            s_partsdetails = null;
        }

        #endregion

        #region マスタ

        private static bool IsJapanese
        {
            get { return TextResources.Culture.Name == "ja-JP"; }
        }

        private static void LoadMasters()
        {
            // Loads only when a cache is missing. After a partial failure, all three lists are
            // read again.
            if (s_categories != null && s_parts != null && s_partsdetails != null)
                return;
            // Rows with DeletFlag set are excluded. Categories are ordered by Code, parts and
            // details by OrderNumber.
            s_categories = new LinqDBAccess { cbfunc = ctx => ctx.GetTable<CategoryMasters>().Where(t => !t.DeletFlag).OrderBy(t => t.Code).ToList() }.DoAccess() as List<CategoryMasters>;
            s_parts = new LinqDBAccess { cbfunc = ctx => ctx.GetTable<PartsMasters>().Where(t => !t.DeletFlag).OrderBy(t => t.OrderNumber).ToList() }.DoAccess() as List<PartsMasters>;
            s_partsdetails = new LinqDBAccess { cbfunc = ctx => ctx.GetTable<PartsDetailMasters>().Where(t => !t.DeletFlag).OrderBy(t => t.OrderNumber).ToList() }.DoAccess() as List<PartsDetailMasters>;
        }

        private void comboBoxParts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PartsMasters parts = comboBoxParts.SelectedItem as PartsMasters;
            // Clearing the part also clears the detail list, so a detail from another part cannot
            // stay selected.
            comboBoxPartsDetail.ItemsSource = parts == null ? null : s_partsdetails?.Where(t => t.PartsId == parts.Id).ToList();
        }

        #endregion

        #region 保存

        private bool SaveCategory(updateparams p)
        {
            SimpleDBWriter w = new SimpleDBWriter();
            SimpleDBWriter.Command c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.UPDATE;
            c.tablename = "tbl_pictures_information";
            // Null selections write null columns, so saving with nothing selected clears the
            // classification on every chosen picture.
            c.fields.Add("col_category_code", p.category?.Code);
            c.fields.Add("col_category_name_en", p.category?.Name);
            c.fields.Add("col_parts_detail_id", p.partsdetail?.Id);
            c.fields.Add("col_parts_name_text", p.partsname);
            // The WHERE clause is built by joining the integer ids, for example ids 3, 8, 12 give
            // "id IN (3,8,12)". One command covers the whole selection.
            c.where.format = "id IN (" + string.Join(",", m_ids) + ")";
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            PartsDetailMasters detail = comboBoxPartsDetail.SelectedItem as PartsDetailMasters;
            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            wp.func = (o) => SaveCategory((updateparams)o);
            wp.obj = new updateparams()
            {
                category = comboBoxCategory.SelectedItem as CategoryMasters,
                partsdetail = detail,
                partsname = detail == null ? null : (IsJapanese ? detail.Name : detail.NameEn)
            };
            wp.title = Title;
            // DoWait hands back SaveCategory's bool. On false, the dialog stays open so the user
            // can retry or cancel.
            if (!(bool)WaitWindow.DoWait(wp))
            {
                MessageBox.Show(TextResources.s016_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            m_result = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
