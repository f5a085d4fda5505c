using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 性別コンバーター
    /// </summary>
    public class GenderConverter : IValueConverter
    {
        /// <summary>
        /// To view
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">対象の型</param>
        /// <param name="parameter">ラジオボタンID</param>
        /// <param name="culture">Cluture</param>
        /// <returns>状態</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source equals a null gender, so a button whose parameter is not a number
            // shows as checked while no gender is set.
            int? flag = (int?)value;
            int? gender = o2ni(parameter);
            return flag == gender;
        }

        /// <summary>
        /// To model
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">対象の型</param>
        /// <param name="parameter">ラジオボタンID</param>
        /// <param name="culture">Cluture</param>
        /// <returns>状態</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so only the newly checked button writes its
            // ID.
            return (bool)value ? o2ni(parameter) : Binding.DoNothing;
        }

        /// <summary>
        /// object を int? に変換
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>int?</returns>
        private int? o2ni(object o)
        {
            int i;
            // The parameter must be a string; non-numeric text gives null.
            return int.TryParse((string)o, out i) ? (int?)i : null;
        }
    }
}
