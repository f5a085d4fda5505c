/*
 * Turns a stored capture-mode integer into a display label for WPF bindings, in one direction
 * only. The first switch maps its codes to POLA, NON POLA or a UV label whose text depends on the
 * current resource culture. The second switch is reached only when the product short name setting
 * matches. Any code that matches neither switch gives an empty string.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	// 保存されている撮影モードを文字列で返します
	public class CaptureModeStringConverter : IValueConverter
	{
		// 文字列にCaptureModeを返す
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch ((int?)value)
				{
				case 96:
				case 99:
				case 102:
				case 105:

				case 4192:
				case 4195:
				case 4198:
					return "POLA";

				case 97:
				case 100:
				case 103:
				case 112:

				case 4193:
				case 4196:
				case 4199:
					return "NON POLA";

				case 98:
				case 101:
				case 104:

				case 4194:
				case 4197:
				case 4200:
					return TextResources.Culture.Name == "ja-JP" ? "UV" : "UV/405nm";
				}
			if (!viewer_c) return "";

			switch ((int?)value)
				{
				case 115:
				case 118:
					return "NORMAL";
				case 116:
				case 119:
					return "GREEN";
				case 117:
				case 120:
					return "PL";
				}
			return "";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Evaluated once, when the converter is constructed.
		/// </summary>
		private bool viewer_c = AppSettings.Default.ProductShortName == "DzIMAGEViewerC";
	}
}
