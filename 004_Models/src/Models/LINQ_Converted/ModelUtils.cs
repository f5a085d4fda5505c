using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	public class ModelUtils
	{
		public static string EmptyStringToNull(string s)
		{
			switch (s) { case "": return null; } return s;
		}

		public class EmptyStringToNullConvertBackConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value; }
			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return EmptyStringToNull((string)value); }
		}
	}
}
