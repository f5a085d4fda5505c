/*
 * Maps rows of the picture information table for LINQ to SQL. Each row records who captured a file
 * and when, its orientation, scale, part and category, size and comments, and the file's identity.
 * It also holds display, trash and capture-mode state. No column takes part in concurrency checks,
 * and two properties without attributes are never read from or written to the table.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	[Table(Name = "tbl_pictures_information")]
	public class PicturesInformation : ITimeStamp
	{
		/// <summary>
		/// Generated by the database on insert and synced back after submit.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }

		[Column(Name = "col_doctor_code", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string DoctorCode { get; set; }

		[Column(Name = "col_patient_code", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string PatientCode { get; set; }

		/// <summary>
		/// Nullable, so a picture can be stored without a capture time.
		/// </summary>
		[Column(Name = "col_capture_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime? CaptureDate { get; set; }

		/// <summary>
		/// Orientation and OrientationOrg are two separate nullable columns, so either can change
		/// without the other.
		/// </summary>
		[Column(Name = "col_orientation", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? Orientation { get; set; }

		[Column(Name = "col_orientation_org", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? OrientationOrg { get; set; }

		/// <summary>
		/// These two properties have no Column attribute, so LINQ to SQL neither loads nor saves
		/// them; only PixelLength, stored as FLOAT, reaches the table.
		/// </summary>
		public ulong? PixelLengthNumerator { get; set; }
		public ulong? PixelLengthDenominator { get; set; }

		[Column(Name = "col_pixel_length", DbType = "FLOAT", UpdateCheck = UpdateCheck.Never)]
		public double? PixelLength { get; set; }

		[Column(Name = "col_parts_detail_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? PartsDetailId { get; set; }

		[Column(Name = "col_category_code", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CategoryCode { get; set; }

		/// <summary>
		/// Width and height are nullable DECIMAL columns held as decimal rather than double.
		/// </summary>
		[Column(Name = "col_issue_size_width", DbType = "DECIMAL", UpdateCheck = UpdateCheck.Never)]
		public decimal? IssueSizeWidth { get; set; }

		[Column(Name = "col_issue_size_height", DbType = "DECIMAL", UpdateCheck = UpdateCheck.Never)]
		public decimal? IssueSizeHeight { get; set; }

		[Column(Name = "col_comment", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Comment { get; set; }

		[Column(Name = "col_remark", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Remark { get; set; }

		[Column(Name = "col_file_physical_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FilePhysicalName { get; set; }

		[Column(Name = "col_file_original_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FileOriginalName { get; set; }

		[Column(Name = "col_file_size", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int FileSize { get; set; }

		[Column(Name = "col_file_sha256_hash", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string FileSha256Hash { get; set; }

		[Column(Name = "col_is_movie", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean IsMovie { get; set; }

		[Column(Name = "col_is_marked", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean IsMarked { get; set; }

		[Column(Name = "col_is_visible", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean IsVisible { get; set; }

		/// <summary>
		/// RetriveDate is non-nullable, unlike TrashDate, so every row carries a value for it.
		/// </summary>
		[Column(Name = "col_retrieve_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime RetriveDate { get; set; }

		/// <summary>
		/// IsTrash and TrashDate are separate columns; nothing in the model keeps them in step.
		/// </summary>
		[Column(Name = "col_is_trash", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean IsTrash { get; set; }

		[Column(Name = "col_trash_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime? TrashDate { get; set; }

		[Column(Name = "col_category_name_en", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string CategoryNameEn { get; set; }

		[Column(Name = "col_parts_name_text", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string PartsNameText { get; set; }

		[Column(Name = "col_camera_model", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string CameraModel { get; set; }

		/// <summary>
		/// A nullable int, the type CaptureModeStringConverter casts its input to; if bound there,
		/// a null gives an empty label.
		/// </summary>
		[Column(Name = "col_capture_mode", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CaptureMode { get; set; }

		/// <summary>
		/// Set by CustomDataContext on submit: both timestamps on insert, and UpdatedAt alone on
		/// update.
		/// </summary>
		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		/// <summary>
		/// Like the other flags here, a BIT column mapped to a non-nullable Boolean.
		/// </summary>
		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean DeletFlag { get; set; }
	}
}
