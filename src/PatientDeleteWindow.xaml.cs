/*
 * Confirms and then marks one patient as deleted. The constructor loads the non-deleted patient
 * with the given code into DataContext for the bindings, and DoDelete skips the dialog when
 * nothing was loaded. OK passes that patient's Id to DeletePatient through WaitWindow, which sets
 * the delete flag on the Omnidoc patient row and on the patient row in one write.
 */
using System;
using System.Linq;
using System.Windows;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PatientDeleteWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PatientDeleteWindow : Window
    {
        private bool m_result = false;

        #region コンストラクタ

        public PatientDeleteWindow(string code)
        {
            InitializeComponent();

            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (ctx) =>
            {
                return (from t in ctx.GetTable<PatientsInformation>()
                        where t.Code == code && t.DeletFlag == false
                        select t).Single();
            };
            // The as cast gives null when DoAccess returns no PatientsInformation, and DoDelete
            // tests for that null.
            DataContext = access.DoAccess() as PatientsInformation;
        }

        // 患者 (と外部サービス患者情報) を削除済みにする 削除した場合true
        public static bool DoDelete(string code)
        {
            PatientDeleteWindow dlg = new PatientDeleteWindow(code);
            if (dlg.DataContext == null)
                return false;
            dlg.ShowDialog();
            return dlg.m_result;
        }

        #endregion

        #region 削除

        /// <summary>
        /// Both UPDATEs go into one SimpleDBWriter, so they commit together or not at all. Rows
        /// that are already flagged are excluded by col_delete_flag = 0. A patient with no Omnidoc
        /// row just updates zero rows there, and the write still succeeds.
        /// </summary>
        private bool DeletePatient(int id)
        {
            SimpleDBWriter w = new SimpleDBWriter();
            // 外部サービス患者情報 (Omnidoc)
            {
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.UPDATE;
                c.tablename = "tbl_omnidoc_patients_information";
                c.fields.Add("col_delete_flag", 1);
                c.where.format = "col_patient_id = @id AND col_delete_flag = 0";
                c.where.args.Add("@id", id);
                w.CommandList.Add(c);
            }
            // 患者情報
            {
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.UPDATE;
                c.tablename = "tbl_patients_information";
                c.fields.Add("col_delete_flag", 1);
                c.where.format = "id = @id AND col_delete_flag = 0";
                c.where.args.Add("@id", id);
                w.CommandList.Add(c);
            }
            return w.DoWrite();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            wp.func = (o) => DeletePatient((int)o);
            // The Id is boxed into wp.obj and unboxed by the (int) cast in wp.func.
            wp.obj = (DataContext as PatientsInformation).Id;
            wp.title = Title;
            if (!(bool)WaitWindow.DoWait(wp))
            {
                MessageBox.Show(TextResources.s014_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // DoDelete reads this after ShowDialog returns; it stays false on Cancel or on a
            // failed write.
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
