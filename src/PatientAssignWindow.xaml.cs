/*
 * Shows a dialog that writes one patient code onto a set of picture rows. The constructor fills
 * the code combo box with non-deleted patients that have a code, sorted by code, and preselects
 * the given code. OK validates the typed text and runs AssignPatient through WaitWindow. On
 * success it stores the code in m_code before closing, and DoAssign returns that value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PatientAssignWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PatientAssignWindow : Window
    {
        /// <summary>
        /// These picture ids get their col_patient_code overwritten. They are joined as literals
        /// into the UPDATE's IN list.
        /// </summary>
        private List<int> m_ids;
        // 操作終了時に返す患者コード 操作キャンセル時はnull
        private string m_code = null;

        #region コンストラクタ

        public PatientAssignWindow(List<int> ids, string code)
        {
            m_ids = ids;

            InitializeComponent();

            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (ctx) =>
            {
                return (from t in ctx.GetTable<VPatientsPictureStatus>()
                        where t.Code != null && t.DeletFlag == false
                        orderby t.Code
                        select t).ToList();
            };
            comboBoxPatientCode.ItemsSource = access.DoAccess() as List<VPatientsPictureStatus>;
            // Text is set instead of SelectedItem, so a code that is not in the list still appears
            // and can be edited.
            comboBoxPatientCode.Text = code ?? "";
        }

        // 画像に患者IDを割り当てる 割り当てた患者コードを返す 操作キャンセル時はnull
        public static string DoAssign(List<int> ids, string code = null)
        {
            PatientAssignWindow dlg = new PatientAssignWindow(ids, code);
            dlg.ShowDialog();
            // m_code is set only on a successful OK, so Cancel or closing the window returns null.
            return dlg.m_code;
        }

        #endregion

        #region 割り当て

        private bool AssignPatient(string code)
        {
            SimpleDBWriter w = new SimpleDBWriter();
            SimpleDBWriter.Command c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.UPDATE;
            c.tablename = "tbl_pictures_information";
            c.fields.Add("col_patient_code", code);
            // Example: ids 3, 8 and 12 give "id IN (3,8,12)", and every row is updated in one
            // DoWrite transaction.
            c.where.format = "id IN (" + string.Join(",", m_ids) + ")";
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string code = comboBoxPatientCode.Text.Trim();
            if (code.Length == 0)
            {
                MessageBox.Show(TextResources.s011_c03_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Accepts only printable ASCII, space through tilde. Inner spaces survive Trim and are
            // allowed, but any kana, kanji or full-width character is rejected.
            if (!Regex.IsMatch(code, @"^[ -~]+$"))
            {
                MessageBox.Show(TextResources.s011_c03_no0003, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            wp.func = (o) => AssignPatient((string)o);
            wp.obj = code;
            wp.title = Title;
            // wp.func returns AssignPatient's bool, and the DoWait result is cast back to bool
            // here.
            if (!(bool)WaitWindow.DoWait(wp))
            {
                MessageBox.Show(TextResources.s013_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            m_code = code;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
