/*
 * Reads rows with one SELECT built from tablename, the field list and an optional WHERE with named
 * parameters. It holds the shared database lock and opens the same connection as SimpleDBWriter.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess
{
	/// <summary>
	/// SQL による読み込み
	/// </summary>
	public class SimpleDBReader
	{
		public string tablename;
		public List<string> fields = new List<string>();	// 空なら全列
		public SimpleDBWhere where = new SimpleDBWhere();

		// 失敗したら null
		public DataTable DoRead()
		{
			lock (DBLockClass.DBLockObject)
			{
				try
				{
					using (var cn = SimpleDBWriter.Open())
					using (var cmd = cn.CreateCommand())
					{
						// Example: fields id and col_comment with where "id = @id" give "SELECT
						// id, col_comment FROM t WHERE id = @id".
						cmd.CommandText = "SELECT " + (fields.Count > 0 ? string.Join(", ", fields) : "*") + " FROM " + tablename
							+ (string.IsNullOrEmpty(where.format) ? "" : " WHERE " + where.format);
						SimpleDBWriter.AddParameters(cmd, where.args);
						var dt = new DataTable();
						using (var r = cmd.ExecuteReader())
							dt.Load(r);
						return dt;
					}
				}
				catch (Exception ex)
				{
					DebugLog.WriteLines("[SimpleDBReader]", ex.Message);
					// A failed read gives null, while no matching rows give an empty table, so
					// callers can tell the two apart.
					return null;
				}
			}
		}
	}
}
