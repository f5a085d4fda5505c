/*
 * Dialog that creates a patient when given no code, or edits the non-deleted patient with the
 * given code. The window's controls bind to the PatientsInformation set as DataContext. Pressing
 * OK queues SQL commands: first the patient row and then, for each enabled external service, that
 * service's row. It runs them through a WaitWindow and closes only if the write succeeds. DoEdit
 * returns the saved code, or null when the dialog is closed without a successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PatientInfoEditWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PatientInfoEditWindow : Window
    {
        /// <summary>
        /// Bundles the edited patient, the mode and the Omnidoc data into one object so they can
        /// pass through WaitWindow's single argument.
        /// </summary>
        private class updateparams
        {
            public PatientsInformation info;
            public bool newpatient;
            public OmnidocPatientsInformation omnidocinfo;
        }

        // 操作終了時に返す患者コード 操作キャンセル時はnull
        public string Code
        {
            get { return m_code; }
        }

        private bool m_newpatient = false;
        private string m_code = null;
        public PatientInfoEditWindow(string code = null)
        {
            m_newpatient = (code == null);

            // The flag is static, so it turns the code check on for every
            // NumericOnlyValidationRule, and only when creating a patient.
            NumericOnlyValidationRule.enablevalidation = m_newpatient;

            InitializeComponent();

            // Birth dates after the moment the window opened cannot be picked.
            DatePickerBirthDate.DisplayDateEnd = DateTime.Now;

            PatientsInformation info;
            if(m_newpatient)
            {
                Title = TextResources.s011_c01_no0001;
                info = new PatientsInformation();
            }
            else
            {
                // The code is the key used by every save command, so it cannot be changed while
                // editing.
                textBoxPatientCode.IsEnabled = false;
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(textBoxFamilyName), textBoxFamilyName);
                // If no non-deleted row has this code, a new object carrying only the code is
                // used, and saving then inserts it.
                info = LoadPatientInfo(code);
            }

            DataContext = info;

            InitializeExternalServices(info);
        }

        /// <summary>
        /// Blocks until the dialog closes; m_code is set only by a successful save, so cancelling
        /// or closing the window returns null.
        /// </summary>
        public static string DoEdit(string code = null)
        {
            PatientInfoEditWindow dlg = new PatientInfoEditWindow(code);
            dlg.ShowDialog();
            return dlg.Code;
        }

        private PatientsInformation LoadPatientInfo(string code)
        {
            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (ctx) =>
            {
                return (from t in ctx.GetTable<PatientsInformation>()
                        where t.Code == code && t.DeletFlag == false
                        select t).SingleOrDefault();
            };
            return (PatientsInformation)access.DoAccess() ?? new PatientsInformation { Code = code };
        }

        private string SavePatientInfo(updateparams p)
        {
            PatientsInformation info = p.info;
            SimpleDBWriter w = new SimpleDBWriter();

            // Insert
            {
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.INSERT;
                // The statement text goes in tablename. It inserts a bare row only when no
                // non-deleted row has this code, so the UPDATE that follows always has a row to
                // fill, for new and existing patients alike.
                c.tablename = "INSERT INTO tbl_patients_information (col_code) SELECT @code WHERE NOT EXISTS (SELECT * FROM tbl_patients_information WHERE col_code = @code AND col_delete_flag = 0)";
                c.fields.Add("@code", info.Code);
                w.CommandList.Add(c);
            }
            // Update
            {
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.UPDATE;
                c.tablename = "tbl_patients_information";
                c.fields.Add("col_family_name", info.FamilyName);
                c.fields.Add("col_first_name", info.FirstName);
                c.fields.Add("col_family_name_kana", info.FamilyNameKana);
                c.fields.Add("col_first_name_kana", info.FirstNameKana);
                c.fields.Add("col_gender_flag", info.GenderFlag);
                c.fields.Add("col_birth_date", info.BirthDate);
                c.fields.Add("col_remark", info.Remark);
                // Targets only the non-deleted row with this code, the same condition the insert
                // checks.
                c.where.format = "col_code = @code AND col_delete_flag = 0";
                c.where.args.Add("@code", info.Code);
                w.CommandList.Add(c);
            }

            // 外部サービス患者情報
            SaveExternalServicesPatientInfo(p, w);

            // All queued commands, including the external service ones, run in this single DoWrite
            // call.
            return w.DoWrite() ? info.Code : null;
        }

        private bool DoUpdate()
        {
            // The DataContext object is the one the bindings wrote the edited values into.
            updateparams p = new updateparams() { newpatient = m_newpatient, info = (PatientsInformation)DataContext };

            // 外部サービス患者情報
            SetExternalServicesUpdateParams(p);

            WaitWindow.WaitParams wp = new WaitWindow.WaitParams();
            // SavePatientInfo gets p as its argument, and its returned code comes back from
            // DoWait.
            wp.func = (o) => SavePatientInfo((updateparams)o);
            wp.obj = p;
            wp.title = Title;
            string code = (string)WaitWindow.DoWait(wp);
            // ShowErrorMessage returns false, so the failure propagates and the window stays open.
            if (code == null)
                return ShowErrorMessage(TextResources.s011_c04_no0001);
            else
            {
                m_code = code;
            }
            return true;
        }

        private bool ShowErrorMessage(string msg)
        {
            MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {

            // Without a successful update the dialog stays open so the user can retry or cancel.
            if (DoUpdate())
                Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each enabled service name is also looked up as a named element and made visible, and the
        /// services container is shown only if at least one service is enabled.
        /// </summary>
        private void InitializeExternalServices(PatientsInformation info)
        {
            List<string> names = ExternalServicesSettings.EnabledServices;
            if (names.Count == 0)
                return;

            ExternalServices.Visibility = Visibility.Visible;
            foreach (string o in names)
            {
                UIElement ui = FindName(o) as UIElement;
                if (ui != null)
                    ui.Visibility = Visibility.Visible;
                switch (o)
                {
                    case "Omnidoc":
                        InitializeOmnidoc(info);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs before the save and, by the same name dispatch, gathers each service's values from
        /// its controls into p.
        /// </summary>
        private void SetExternalServicesUpdateParams(updateparams p)
        {
            foreach (string o in ExternalServicesSettings.EnabledServices)
            {
                switch (o)
                {
                    case "Omnidoc":
                        SetOmnidocUpdateParams(p);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds each service's commands to the same writer after the patient commands, so they run
        /// in the same DoWrite.
        /// </summary>
        private void SaveExternalServicesPatientInfo(updateparams p, SimpleDBWriter w)
        {
            foreach (string o in ExternalServicesSettings.EnabledServices)
            {
                switch (o)
                {
                    case "Omnidoc":
                        SaveOmnidocPatientInfo(p, w);
                        break;
                }
            }
        }

        private void InitializeOmnidoc(PatientsInformation info)
        {
            {
                LinqDBAccess access = new LinqDBAccess();
                access.cbfunc = (ctx) =>
                {
                    return (from t in ctx.GetTable<OmnidocRegimeMasters>()
                            where t.DeletFlag == false
                            orderby t.Regime
                            select t).ToList();
                };
                // Regime master rows that are not deleted, sorted by Regime, become the combo box
                // items.
                List<OmnidocRegimeMasters> regimes = access.DoAccess() as List<OmnidocRegimeMasters>;
                ComboBoxOmnidocRegime.ItemsSource = regimes;
            }
            {
                LinqDBAccess access = new LinqDBAccess();
                access.cbfunc = (ctx) =>
                {
                    return (from t in ctx.GetTable<OmnidocPatientsInformation>()
                            where t.PatientId == info.Id && t.DeletFlag == false
                            select t).SingleOrDefault();
                };
                OmnidocPatientsInformation omidocinfo =
                    access.DoAccess() as OmnidocPatientsInformation ?? new OmnidocPatientsInformation();
                // If either value is missing, the regime is reset to "01", even when a regime was
                // stored.
                if (omidocinfo.Nir == null || omidocinfo.Regime == null)
                    omidocinfo.Regime = "01";
                // The stored NIR goes into the text box's Tag, not its Text.
                TextBoxOmnidocNir.Tag = omidocinfo.Nir;
                ComboBoxOmnidocRegime.SelectedValue = omidocinfo.Regime;
            }
        }

        private void SetOmnidocUpdateParams(updateparams p)
        {
            OmnidocPatientsInformation omidocinfo = new OmnidocPatientsInformation();
            // The display groups the NIR with spaces; removing them stores the plain characters.
            // When the box is empty, Nir and Regime keep a new object's defaults, and the update
            // writes those over stored values.
            string nir = TextBoxOmnidocNir.Text.Replace(" ", "");
            if (!string.IsNullOrEmpty(nir))
            {
                omidocinfo.Nir = nir;
                omidocinfo.Regime = ComboBoxOmnidocRegime.SelectedValue as string;
            }
            p.omnidocinfo = omidocinfo;
        }

        private void SaveOmnidocPatientInfo(updateparams p, SimpleDBWriter w)
        {
            // Insert
            {
                // Adds an Omnidoc row for the patient with this code only when no non-deleted one
                // exists. It is queued after the patient insert, so a new patient's id already
                // exists when it runs.
                string sql = "INSERT INTO tbl_omnidoc_patients_information (col_patient_id) SELECT id FROM tbl_patients_information WHERE col_code = @code AND col_delete_flag = 0 AND id NOT IN (SELECT col_patient_id FROM tbl_omnidoc_patients_information WHERE col_delete_flag = 0)";
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.INSERT;
                c.tablename = sql;
                c.fields.Add("@code", p.info.Code);
                w.CommandList.Add(c);
            }
            // Update
            {
                SimpleDBWriter.Command c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.UPDATE;
                c.tablename = "tbl_omnidoc_patients_information";
                c.fields.Add("col_nir", p.omnidocinfo.Nir);
                c.fields.Add("col_regime", p.omnidocinfo.Regime);
                // The row is found through the patient code, since the code is the only key this
                // dialog holds.
                c.where.format = "col_patient_id IN (SELECT id FROM tbl_patients_information WHERE col_code = @code AND col_delete_flag = 0)";
                c.where.args.Add("@code", p.info.Code);
                w.CommandList.Add(c);
            }
        }
    }
}
