/*
 * Maps rows of the Omnidoc regime master table, each a Regime value with its Description, for LINQ
 * to SQL. No column takes part in concurrency checks.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	[Table(Name = "tbl_omnidoc_regime_masters")]
	public class OmnidocRegimeMasters : ITimeStamp
	{
		/// <summary>
		/// Generated by the database on insert and synced back; held as long over an INT column.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public long Id { get; set; }

		[Column(Name = "col_regime", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Regime { get; set; }

		[Column(Name = "col_description", DbType = "VARCHAR", UpdateCheck = UpdateCheck.Never)]
		public string Description { get; set; }

		/// <summary>
		/// Stamped on submit by CustomDataContext.
		/// </summary>
		[Column(Name = "col_created_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime CreatedAt { get; set; }

		[Column(Name = "col_updated_at", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
		public DateTime UpdatedAt { get; set; }

		[Column(Name = "col_delete_flag", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public Boolean DeletFlag { get; set; }
	}
}
