/*
 * Maps rows of the patient information table for LINQ to SQL and adds two unmapped, read-only
 * display properties. FullName orders the family and first names by the current resource culture.
 * Gender turns the stored flag into a localized text. No column takes part in concurrency checks.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	[Table(Name = "tbl_patients_information")]
	public class PatientsInformation : ITimeStamp
	{
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }

		[Column(Name = "col_code", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Code { get; set; }

		/// <summary>
		/// For FullName, family A and first B give "A B" under ja-JP and "B A" otherwise. With both
		/// names null or empty, the format yields a single space, so FullName returns null.
		/// </summary>
		[Column(Name = "col_family_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FamilyName { get; set; }

		[Column(Name = "col_first_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FirstName { get; set; }

		[Column(Name = "col_family_name_kana", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FamilyNameKana { get; set; }

		[Column(Name = "col_first_name_kana", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FirstNameKana { get; set; }

		/// <summary>
		/// Gender reads 0 and 1 as two localized texts; null or any other value gives null.
		/// </summary>
		[Column(Name = "col_gender_flag", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? GenderFlag { get; set; }

		/// <summary>
		/// Nullable; passed to ModelUtils.Age, a missing date yields a null age.
		/// </summary>
		[Column(Name = "col_birth_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime? BirthDate { get; set; }

		[Column(Name = "col_remark", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Remark { get; set; }

		[Column(Name = "col_is_visible", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public bool IsVisible { get; set; }

		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public bool DeletFlag { get; set; }

		/// <summary>
		/// 姓＋名
		/// </summary>
		public string FullName { get { var name = string.Format((TextResources.Culture.Name == "ja-JP") ? "{0} {1}" : "{1} {0}", FamilyName, FirstName); return name.Length == 1 ? null : name; } }

		/// <summary>
		/// 性別
		/// </summary>
		public string Gender { get { switch (GenderFlag) { case 0: return TextResources.s010_c02_no1002; case 1: return TextResources.s010_c02_no1003; } return null; } }
	}
}
