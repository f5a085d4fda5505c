/*
 * Confirmation dialog that either moves pictures to the trash, setting the trash flag and date, or
 * marks them deleted, for a list of picture ids. The update runs through WaitWindow as one UPDATE
 * over all ids. DoDelete returns true only when that write succeeded and the dialog closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// FileDeleteWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileDeleteWindow : Window
    {
        private List<int> m_ids;
        /// <summary>
        /// true sets col_is_trash and col_trash_date; false sets col_delete_flag.
        /// </summary>
        private bool m_totrash;
        private bool m_result = false;

        #region コンストラクタ

        public FileDeleteWindow(List<int> ids, bool totrash, bool fromtrash)
        {
            m_ids = ids;
            m_totrash = totrash;

            InitializeComponent();

            // fromtrash only picks the title. The action itself depends on totrash.
            Title = fromtrash ? TextResources.s001_c01_no1004 : TextResources.s001_c01_no1009;
            // The message shows how many ids were passed, not how many rows will change.
            textBlockMessage.Text = string.Format(totrash ? TextResources.s012_c03_no0001 : TextResources.s012_c03_no0002, ids.Count);
        }

        // 削除の確認と実行 (totrash: ゴミ箱へ移動, それ以外: 削除済みにする) 変更した場合true
        public static bool DoDelete(List<int> ids, bool totrash, bool fromtrash)
        {
            FileDeleteWindow dlg = new FileDeleteWindow(ids, totrash, fromtrash);
            dlg.ShowDialog();
            return dlg.m_result;
        }

        #endregion

        #region 削除

        private bool DeletePictures()
        {
            SimpleDBWriter w = new SimpleDBWriter();
            SimpleDBWriter.Command c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.UPDATE;
            c.tablename = "tbl_pictures_information";
            if (m_totrash)
            {
                c.fields.Add("col_is_trash", 1);
                // The trash date is the local time of this save.
                c.fields.Add("col_trash_date", DateTime.Now);
            }
            else
            {
                c.fields.Add("col_delete_flag", 1);
            }
            // The col_delete_flag = 0 condition leaves already-deleted rows unchanged. Example:
            // ids 4, 9 give "id IN (4,9) AND col_delete_flag = 0".
            c.where.format = "id IN (" + string.Join(",", m_ids) + ") AND col_delete_flag = 0";
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            wp.func = (o) => DeletePictures();
            wp.title = Title;
            // DoWait hands back DeletePictures' bool. On failure the dialog stays open and
            // m_result stays false.
            if (!(bool)WaitWindow.DoWait(wp))
            {
                MessageBox.Show(TextResources.s012_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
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
