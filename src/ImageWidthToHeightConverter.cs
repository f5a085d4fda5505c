/*
 * The bound value must be a boxed double, so 400.0 converts to 300.0; other types throw at the
 * cast, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    // 印刷する画像枠の高さ (幅の 3/4)
    public class ImageWidthToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return (double)value * 3 / 4; }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
