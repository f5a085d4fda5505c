/*
 * Maps rows of the category master table to objects for LINQ to SQL. No column takes part in
 * concurrency checks, so an update is matched by primary key alone.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	[Table(Name = "tbl_category_masters")]
	public class CategoryMasters : ITimeStamp
	{
		/// <summary>
		/// The database assigns this on insert, and it is copied back into the object once the
		/// insert is submitted.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public int Id { get; set; }

		[Column(Name = "col_change_classification", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int ChangeClassification { get; set; }

		[Column(Name = "col_code", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int Code { get; set; }

		[Column(Name = "col_name", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		[Column(Name = "col_name_kana", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string NameKana { get; set; }

		/// <summary>
		/// Set by CustomDataContext on submit, because the class implements ITimeStamp.
		/// </summary>
		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean DeletFlag { get; set; }
	}
}
