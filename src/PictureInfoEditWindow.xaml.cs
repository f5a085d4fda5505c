/*
 * Edits the comment and remark of one or more pictures at once. The constructor loads the selected
 * rows and fills each text box only when all of them share one value. OK packs both texts into
 * updateparams and runs SavePictureInfo under WaitWindow, which writes the same two values to
 * every selected row in one UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PictureInfoEditWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureInfoEditWindow : Window
    {
        /// <summary>
        /// Carries both texts to wp.func through wp.obj as one object.
        /// </summary>
        private class updateparams
        {
            public string comment;
            public string remark;
        }

        private List<int> m_ids;
        private bool m_result = false;

        #region コンストラクタ

        public PictureInfoEditWindow(List<int> ids)
        {
            m_ids = ids;

            InitializeComponent();

            // 全画像で同じ値のときだけ表示する
            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (ctx) =>
            {
                return (from t in ctx.GetTable<PicturesInformation>()
                        where ids.Contains(t.Id)
                        select t).ToList();
            };
            // A result that is not this list type becomes an empty list, so both boxes stay blank.
            List<PicturesInformation> list = access.DoAccess() as List<PicturesInformation> ?? new List<PicturesInformation>();
            // Example: comments "A" and "A" give one distinct value, so "A" is shown. "A" and "B"
            // give two, so the box stays empty. An empty list gives zero and also leaves it empty.
            if (list.Select(t => t.Comment).Distinct().Count() == 1)
                textBoxComment.Text = list[0].Comment;
            if (list.Select(t => t.Remark).Distinct().Count() == 1)
                textBoxRemark.Text = list[0].Remark;
        }

        // 画像のコメントと備考を編集する (複数の場合は同じ値を設定) 保存した場合true
        public static bool DoEdit(List<int> ids)
        {
            PictureInfoEditWindow dlg = new PictureInfoEditWindow(ids);
            dlg.ShowDialog();
            return dlg.m_result;
        }

        #endregion

        #region 保存

        /// <summary>
        /// Both columns are always set, so OK writes the current text of each box to every selected
        /// row. That includes a box left empty because the values differed.
        /// </summary>
        private bool SavePictureInfo(updateparams p)
        {
            SimpleDBWriter w = new SimpleDBWriter();
            SimpleDBWriter.Command c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.UPDATE;
            c.tablename = "tbl_pictures_information";
            c.fields.Add("col_comment", p.comment);
            c.fields.Add("col_remark", p.remark);
            c.where.format = "id IN (" + string.Join(",", m_ids) + ")";
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            wp.func = (o) => SavePictureInfo((updateparams)o);
            wp.obj = new updateparams()
            {
                comment = textBoxComment.Text.Length > 0 ? textBoxComment.Text : null,
                remark = textBoxRemark.Text.Length > 0 ? textBoxRemark.Text : null
            };
            wp.title = Title;
            if (!(bool)WaitWindow.DoWait(wp))
            {
                MessageBox.Show(TextResources.s015_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // DoEdit reads this after ShowDialog returns; it stays false on Cancel or on a failed
            // write.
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
