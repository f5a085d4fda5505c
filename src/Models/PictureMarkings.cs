using System;
using System.Data;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	/// <summary>
	/// LINQ to SQL mapping for tbl_picture_markings. As an ITimeStamp, its timestamps are set by
	/// CustomDataContext.
	/// </summary>
	[Table(Name = "tbl_picture_markings")]
	public class PictureMarkings : ITimeStamp
	{
		/// <summary>
		/// Generated by the database and synced back on insert. Updates skip conflict checks.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public long Id { get; set; }

		[Column(Name = "col_picture_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int PictureId { get; set; }

		[Column(Name = "col_object_json", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string ObjectJson { get; set; }

		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean DeletFlag { get; set; }
	}
}
