/*
 * Checks a patient code typed into the edit window, and only while the static switch is on. An
 * empty value, a code held by a visible, non-deleted patient, or a value with characters outside
 * printable ASCII is each rejected with its own message.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Text.RegularExpressions;

using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 患者ID入力値検証
    /// </summary>
    public class NumericOnlyValidationRule : ValidationRule
    {
        /// <summary>
        /// Loaded from the database when the rule object is created, so codes saved later are not
        /// seen by that instance.
        /// </summary>
        private string[] patientcodes = LoadPatientCodes();

        /// <summary>
        /// 患者IDリスト取得
        /// </summary>
        /// <returns>IDリスト</returns>
        private static string[] LoadPatientCodes()
        {
            LinqDBAccess access = new LinqDBAccess();
            access.cbfunc = (cxt) => (from t in cxt.GetTable<PatientsInformation>()
                                      where t.IsVisible == true && t.DeletFlag == false
                                      select t.Code).ToArray();
            return (string[])access.DoAccess();
        }

        /// <summary>
        /// Static, so one setting covers every rule instance; while false, Validate accepts any
        /// value.
        /// </summary>
        public static bool enablevalidation { get; set; }

        /// <summary>
        /// 入力値検証
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="cultureInfo">文化情報</param>
        /// <returns>検証結果</returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // 非検証中
            if (!enablevalidation)
                return ValidationResult.ValidResult;

            // 検証ロジック
            string str = System.Convert.ToString(value);
            // A null value lands here too, since Convert.ToString turns null into an empty string.
            if (str.Length == 0)
                return new ValidationResult(false, TextResources.s011_c03_no0001);
            if (patientcodes.Contains(str))
                return new ValidationResult(false, TextResources.s011_c03_no0002);
            // The class covers space through tilde, so letters and symbols pass as well as digits.
            if (Regex.IsMatch(str, @"^[ -~]+$"))
                return ValidationResult.ValidResult;
            return new ValidationResult(false, TextResources.s011_c03_no0003);
        }
    }
}
