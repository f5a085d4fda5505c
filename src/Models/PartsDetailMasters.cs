/*
 * Maps rows of the parts detail master table for LINQ to SQL: a name and its English form, an
 * order number and a parts id. No column takes part in concurrency checks.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	[Table(Name = "tbl_parts_detail_masters")]
	public class PartsDetailMasters : ITimeStamp
	{
		/// <summary>
		/// Generated by the database on insert and copied back into the object after submit.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }

		[Column(Name = "col_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		[Column(Name = "col_name_en", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string NameEn { get; set; }

		[Column(Name = "col_order_number", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int OrderNumber { get; set; }

		[Column(Name = "col_parts_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int PartsId { get; set; }

		/// <summary>
		/// CreatedAt and UpdatedAt are set by CustomDataContext when changes are submitted.
		/// </summary>
		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean DeletFlag { get; set; }
	}
}
