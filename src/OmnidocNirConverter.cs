/*
 * Turns any input into the grouped display form of an Omnidoc recipient ID. Spaces and disallowed
 * characters are dropped, at most 15 characters are kept, and these are split into groups of 1, 2,
 * 2, 2, 3, 3 and 2 joined by single spaces. The internal Convert is also used by
 * OmnidocNirValidationRule to judge completeness.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Text.RegularExpressions;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// Omnidoc 受給者IDフォーマットコンバーター
    /// </summary>
    public class OmnidocNirConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a string is treated as empty and gives an empty result.
        /// </summary>
        internal string Convert(object value)
        {
            // 使用不可文字削除
            string str = (value as string ?? "").Replace(" ", "");
            // After each removal the scan restarts from the beginning, because deleting a
            // character shifts later ones and changes which one sits at position 6.
            bool restart;
            do
            {
                restart = false;
                for (int i = 0; i < str.Length; i++)
                {
                    // Only the seventh character may be a or b in either case; all others must be
                    // digits.
                    string regexp = (i == 6) ? @"[0-9abAB]" : @"[0-9]";
                    if (!Regex.IsMatch(str.Substring(i, 1), regexp))
                    {
                        str = str.Remove(i, 1);
                        restart = true;
                        break;
                    }
                }
            } while (restart);

            // フォーマット整形
            str = str.PadRight(15); // 066124295033000
            List<string> ls = new List<string>();
            ls.Add(str.Substring(0, 1).TrimEnd());   //  0
            ls.Add(str.Substring(1, 2).TrimEnd());   //  66
            ls.Add(str.Substring(3, 2).TrimEnd());   //  12
            ls.Add(str.Substring(5, 2).TrimEnd());   //  42
            ls.Add(str.Substring(7, 3).TrimEnd());   //  950
            ls.Add(str.Substring(10, 3).TrimEnd());  //  330
            ls.Add(str.Substring(13, 2).TrimEnd());  //  00
            // Trailing padding is trimmed and empty groups are removed, so "0661" gives "0 66 1".
            str = string.Join(" ", ls.FindAll(o => !string.IsNullOrEmpty(o)));
            return str;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value; // TextBox（値あり） → TextBox（値なし）の場合、ConvertBackしてからTextBoxに戻す場合がある。
        }
    }
}
