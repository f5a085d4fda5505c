/*
 * Accepts an Omnidoc recipient ID only when, after formatting by OmnidocNirConverter, it is empty
 * or complete.
 */
using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// Omnidoc 受給者ID入力値検証
    /// </summary>
    public class OmnidocNirValidationRule : ValidationRule
    {
        /// <summary>
        /// 入力値検証
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="cultureInfo">文化情報</param>
        /// <returns>検証結果</returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            object raw;
            // When the rule runs after the source update it receives a BindingExpression, and the
            // source property is then read by reflection.
            if (value is BindingExpression)
            {
                BindingExpression b = value as BindingExpression;
                object parent = b.ResolvedSource;
                raw = parent.GetType().GetProperty(b.ResolvedSourcePropertyName).GetValue(parent); // BindingValueは実値に無害の整形が加わるので、元の値を取得しなおす。
            }
            else
                raw = value;
            string str = new OmnidocNirConverter().Convert(raw);
            // 21 is a full 15 characters plus six separating spaces, so any partial ID fails, with
            // no error text.
            if (str.Length == 0 || str.Length == 21)
                return ValidationResult.ValidResult;
            return new ValidationResult(false, null);
        }
    }
}
