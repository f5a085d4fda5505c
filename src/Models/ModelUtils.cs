/*
 * Model helpers: an empty-to-null string mapping, an age at a given time, and a converter that
 * applies the mapping only when values flow back from the view.
 */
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

		// 年齢 (at の時点)
		public static int? Age(DateTime? birth, DateTime? at)
		{
			if (birth == null || at == null) return null;
			int age = at.Value.Year - birth.Value.Year;
			// Subtracts one while the birthday in the at year is still ahead; either null input
			// gives null.
			return at.Value.Date < birth.Value.Date.AddYears(age) ? age - 1 : age;
		}

		public class EmptyStringToNullConvertBackConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value; }
			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return EmptyStringToNull((string)value); }
		}
	}
}
