/*
 * LINQ to SQL mappings for two views of picture rows: live pictures with patient and category
 * data, and trashed pictures for the trash tab. Both implement IDataAreaInfoContent, so the
 * thumbnail area can list either kind. Only IsMarked, CameraModel and CaptureMode on the live type
 * raise PropertyChanged when set, and every other property changes without notice. Display helpers
 * pick the full name by the current TextResources culture and build file paths from
 * AppSettings.Default.ImageFileDir.
 */
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.IO;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// 画像情報ビュー (削除・ゴミ箱以外の画像＋患者情報＋分類名)
	/// </summary>
	[Table(Name = "v_pictures_information")]
	public class VPicturesInformation : IDataAreaInfoContent, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given property name and does nothing when no handler is
		/// subscribed.
		/// </summary>
		void Notify(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }

		/// <summary>
		/// Primary key, which LINQ to SQL uses to identify the row.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true)]
		public int Id { get; set; }

		[Column(Name = "col_doctor_code", DbType = "VARCHAR")]
		public string DoctorCode { get; set; }

		[Column(Name = "col_patient_code", DbType = "VARCHAR")]
		public string PatientCode { get; set; }

		[Column(Name = "col_capture_date", DbType = "DATETIME")]
		public DateTime? CaptureDate { get; set; }

		[Column(Name = "col_orientation", DbType = "INT")]
		public int? Orientation { get; set; }

		[Column(Name = "col_orientation_org", DbType = "INT")]
		public int? OrientationOrg { get; set; }

		/// <summary>
		/// No Column attribute, so these stay null after loading and hold a value only if other
		/// code assigns one.
		/// </summary>
		public ulong? PixelLengthNumerator { get; set; }
		public ulong? PixelLengthDenominator { get; set; }

		[Column(Name = "col_pixel_length", DbType = "FLOAT")]
		public double? PixelLength { get; set; }

		[Column(Name = "col_parts_detail_id", DbType = "INT")]
		public int? PartsDetailId { get; set; }

		[Column(Name = "col_category_code", DbType = "INT")]
		public int? CategoryCode { get; set; }

		[Column(Name = "col_category_name", DbType = "VARCHAR")]
		public string CategoryName { get; set; }

		[Column(Name = "col_category_name_en", DbType = "VARCHAR")]
		public string CategoryNameEn { get; set; }

		[Column(Name = "col_parts_name_text", DbType = "VARCHAR")]
		public string PartsNameText { get; set; }

		[Column(Name = "col_comment", DbType = "VARCHAR")]
		public string Comment { get; set; }

		[Column(Name = "col_remark", DbType = "VARCHAR")]
		public string Remark { get; set; }

		[Column(Name = "col_file_physical_name", DbType = "VARCHAR")]
		public string FilePhysicalName { get; set; }

		[Column(Name = "col_file_original_name", DbType = "VARCHAR")]
		public string FileOriginalName { get; set; }

		[Column(Name = "col_file_size", DbType = "INT")]
		public int FileSize { get; set; }

		[Column(Name = "col_is_movie", DbType = "BIT")]
		public bool IsMovie { get; set; }

		/// <summary>
		/// The backing field lets the setter notify bindings when the mark flag is toggled.
		/// </summary>
		bool _ismarked;
		[Column(Name = "col_is_marked", DbType = "BIT")]
		public bool IsMarked { get { return _ismarked; } set { _ismarked = value; Notify("IsMarked"); } }

		/// <summary>
		/// Non-nullable, unlike CaptureDate and TrashDate, so the view must supply a value for
		/// every row.
		/// </summary>
		[Column(Name = "col_retrieve_date", DbType = "DATETIME")]
		public DateTime RetriveDate { get; set; }

		[Column(Name = "col_is_trash", DbType = "BIT")]
		public bool IsTrash { get; set; }

		[Column(Name = "col_trash_date", DbType = "DATETIME")]
		public DateTime? TrashDate { get; set; }

		/// <summary>
		/// CameraModel and CaptureMode are settable through IDataAreaInfoContent, and these setters
		/// notify so edits show at once.
		/// </summary>
		string _cameramodel;
		[Column(Name = "col_camera_model", DbType = "VARCHAR")]
		public string CameraModel { get { return _cameramodel; } set { _cameramodel = value; Notify("CameraModel"); } }

		int? _capturemode;
		[Column(Name = "col_capture_mode", DbType = "INT")]
		public int? CaptureMode { get { return _capturemode; } set { _capturemode = value; Notify("CaptureMode"); } }

		[Column(Name = "col_delete_flag", DbType = "BIT")]
		public bool DeletFlag { get; set; }

		#region 患者情報
		[Column(Name = "col_family_name", DbType = "VARCHAR")]
		public string FamilyName { get; set; }

		[Column(Name = "col_first_name", DbType = "VARCHAR")]
		public string FirstName { get; set; }

		[Column(Name = "col_family_name_kana", DbType = "VARCHAR")]
		public string FamilyNameKana { get; set; }

		[Column(Name = "col_first_name_kana", DbType = "VARCHAR")]
		public string FirstNameKana { get; set; }

		[Column(Name = "col_birth_date", DbType = "DATETIME")]
		public DateTime? BirthDate { get; set; }

		[Column(Name = "col_gender_flag", DbType = "INT")]
		public int? GenderFlag { get; set; }

		[Column(Name = "col_patient_remark", DbType = "VARCHAR")]
		public string PatientRemark { get; set; }

		// 姓 名
		[Column(Name = "col_full_name", DbType = "VARCHAR")]
		public string _FullName { get; set; }

		// First Family
		[Column(Name = "col_full_name_en", DbType = "VARCHAR")]
		public string _FullNameEn { get; set; }
		#endregion

		/// <summary>
		/// Chosen when read: ja-JP gets the family-first name and every other culture the
		/// English-order one; no notification is raised for it.
		/// </summary>
		public string FullName { get { return TextResources.Culture.Name == "ja-JP" ? _FullName : _FullNameEn; } }

		/// <summary>
		/// Same mapping as VPatientsPictureStatus: 0 and 1 give localized text, and anything else
		/// gives null.
		/// </summary>
		public string Gender { get { switch (GenderFlag) { case 0: return TextResources.s010_c02_no1002; case 1: return TextResources.s010_c02_no1003; } return null; } }

		// 撮影時の年齢
		public int? Age { get { return ModelUtils.Age(BirthDate, CaptureDate); } }

		/// <summary>
		/// Joins the configured image directory with the stored file name; Path.Combine throws if
		/// FilePhysicalName is null.
		/// </summary>
		public string ImagePath { get { return Path.Combine(AppSettings.Default.ImageFileDir, FilePhysicalName); } }

		/// <summary>
		/// Thumbnails load from the full image file; there is no separate thumbnail path.
		/// </summary>
		public string ThumbnailPath { get { return ImagePath; } }
	}

	/// <summary>
	/// ゴミ箱の画像 (ゴミ箱タブの項目)
	/// </summary>
	[Table(Name = "v_pictures_information_trash")]
	public class VPicturesInformation_Trash : IDataAreaInfoContent
	{
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true)]
		public int Id { get; set; }

		[Column(Name = "col_patient_code", DbType = "VARCHAR")]
		public string PatientCode { get; set; }

		[Column(Name = "col_capture_date", DbType = "DATETIME")]
		public DateTime? CaptureDate { get; set; }

		[Column(Name = "col_orientation", DbType = "INT")]
		public int? Orientation { get; set; }

		[Column(Name = "col_file_physical_name", DbType = "VARCHAR")]
		public string FilePhysicalName { get; set; }

		[Column(Name = "col_is_movie", DbType = "BIT")]
		public bool IsMovie { get; set; }

		/// <summary>
		/// Plain auto-properties here: nothing in the trash type raises change notifications.
		/// </summary>
		[Column(Name = "col_is_marked", DbType = "BIT")]
		public bool IsMarked { get; set; }

		[Column(Name = "col_trash_date", DbType = "DATETIME")]
		public DateTime? TrashDate { get; set; }

		[Column(Name = "col_camera_model", DbType = "VARCHAR")]
		public string CameraModel { get; set; }

		[Column(Name = "col_capture_mode", DbType = "INT")]
		public int? CaptureMode { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT")]
		public bool DeletFlag { get; set; }

		[Column(Name = "col_family_name", DbType = "VARCHAR")]
		public string FamilyName { get; set; }

		[Column(Name = "col_first_name", DbType = "VARCHAR")]
		public string FirstName { get; set; }

		[Column(Name = "col_full_name", DbType = "VARCHAR")]
		public string _FullName { get; set; }

		[Column(Name = "col_full_name_en", DbType = "VARCHAR")]
		public string _FullNameEn { get; set; }

		/// <summary>
		/// Same culture choice as the live type's FullName.
		/// </summary>
		public string FullName { get { return TextResources.Culture.Name == "ja-JP" ? _FullName : _FullNameEn; } }

		public string ImagePath { get { return Path.Combine(AppSettings.Default.ImageFileDir, FilePhysicalName); } }

		/// <summary>
		/// As in the live type, the thumbnail is the image file itself.
		/// </summary>
		public string ThumbnailPath { get { return ImagePath; } }
	}
}
