/*
 * LINQ to SQL read mapping of the v_dates_picture_status view; each property maps through its
 * Column attribute, so property names may change but the Name strings must match the view's
 * columns.
 */
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 撮影日ごとの画像数 (年・月・日の行と撮影日のない画像の行)
	/// </summary>
	[Table(Name = "v_dates_picture_status")]
	public class VDatesPictureStatus
	{
		// "yyyy" / "yyyyMM" / "yyyyMMdd"、撮影日なしは ""
		[Column(Name = "col_key", DbType = "VARCHAR")]
		public string Key { get; set; }

		[Column(Name = "col_year", DbType = "INT")]
		public int? Year { get; set; }

		[Column(Name = "col_month", DbType = "INT")]
		public int? Month { get; set; }

		[Column(Name = "col_day", DbType = "INT")]
		public int? Day { get; set; }

		// 1: 年 2: 月 3: 日 0: 不明
		[Column(Name = "col_template_select_key", DbType = "INT")]
		public int TemplateSelectKey { get; set; }

		[Column(Name = "col_pictures_num", DbType = "INT")]
		public int PicturesNum { get; set; }

		/// <summary>
		/// The property is spelled DeletFlag, and queries must use that name.
		/// </summary>
		[Column(Name = "col_delete_flag", DbType = "BIT")]
		public bool DeletFlag { get; set; }
	}
}
