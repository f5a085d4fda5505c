/*
 * LINQ to SQL mapping of per-patient picture counts, plus computed display properties: a full name
 * ordered by culture, a localized gender and the current age. The computed properties have no
 * Column attribute, so they are not read from the view.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 患者ごとの画像数 (患者コードのない画像は Code = null の 1 行)
	/// </summary>
	[Table(Name = "v_patients_picture_status")]
	public class VPatientsPictureStatus
	{
		[Column(Name = "col_code", DbType = "VARCHAR")]
		public string Code { get; set; }

		[Column(Name = "col_family_name", DbType = "VARCHAR")]
		public string FamilyName { get; set; }

		[Column(Name = "col_first_name", DbType = "VARCHAR")]
		public string FirstName { get; set; }

		[Column(Name = "col_family_name_kana", DbType = "VARCHAR")]
		public string FamilyNameKana { get; set; }

		[Column(Name = "col_first_name_kana", DbType = "VARCHAR")]
		public string FirstNameKana { get; set; }

		[Column(Name = "col_gender_flag", DbType = "INT")]
		public int? GenderFlag { get; set; }

		[Column(Name = "col_birth_date", DbType = "DATETIME")]
		public DateTime? BirthDate { get; set; }

		[Column(Name = "col_remark", DbType = "VARCHAR")]
		public string Remark { get; set; }

		[Column(Name = "col_pictures_num", DbType = "INT")]
		public int PicturesNum { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT")]
		public bool DeletFlag { get; set; }

		/// <summary>
		/// Family name comes first under ja-JP and the given name first otherwise; when both are
		/// null or empty, the formatted string is a single space, so length 1 returns null.
		/// </summary>
		public string FullName { get { var name = string.Format((TextResources.Culture.Name == "ja-JP") ? "{0} {1}" : "{1} {0}", FamilyName, FirstName); return name.Length == 1 ? null : name; } }

		/// <summary>
		/// Any GenderFlag other than 0 or 1, including null, gives null.
		/// </summary>
		public string Gender { get { switch (GenderFlag) { case 0: return TextResources.s010_c02_no1002; case 1: return TextResources.s010_c02_no1003; } return null; } }

		/// <summary>
		/// Age is measured against today's date, unlike the capture-date age of
		/// VPicturesInformation.
		/// </summary>
		public int? Age { get { return ModelUtils.Age(BirthDate, DateTime.Today); } }
	}
}
