/*
 * Writes a list of commands inside one transaction, on a connection opened from the app settings.
 * Each Command is either raw SQL with named parameters, or an UPDATE built from a column-to-value
 * map and a SimpleDBWhere. DoWrite runs the commands in list order under the shared database lock
 * and reports success as a bool.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess
{
	/// <summary>
	/// WHERE 句 (@パラメータ付き) とその値
	/// </summary>
	public class SimpleDBWhere
	{
		public string format;
		public Dictionary<string, object> args = new Dictionary<string, object>();
	}

	/// <summary>
	/// SQL による書き込み。CommandList をひとつのトランザクションで実行する
	/// </summary>
	public class SimpleDBWriter
	{
		public enum CommandKind
		{
			INSERT,		// tablename: SQL 文, fields: パラメータ
			UPDATE,		// tablename: テーブル名, fields: 列 → 値, where: 条件
			SqlUpdate,	// tablename: SQL 文 (複文可), fields: パラメータ
		}

		public class Command
		{
			public CommandKind kind;
			public string tablename;
			public Dictionary<string, object> fields = new Dictionary<string, object>();
			public SimpleDBWhere where = new SimpleDBWhere();
		}

		public List<Command> CommandList = new List<Command>();

		public Command NewCommand()
		{
			return new Command();
		}

		// すべて成功したら true。失敗したら何も書き込まずに false
		public bool DoWrite()
		{
			lock (DBLockClass.DBLockObject)
			{
				try
				{
					using (var cn = Open())
					using (var tr = cn.BeginTransaction())
					{
						foreach (var c in CommandList)
						{
							using (var cmd = cn.CreateCommand())
							{
								cmd.Transaction = tr;
								var args = c.fields;
								if (c.kind == CommandKind.UPDATE)
								{
									// Example: fields col_comment and col_remark become
									// "col_comment = @__set0, col_remark = @__set1". The generated
									// names keep the set values apart from the where parameters.
									var sets = c.fields.Keys.Select((k, i) => k + " = @__set" + i);
									cmd.CommandText = "UPDATE " + c.tablename + " SET " + string.Join(", ", sets) + " WHERE " + c.where.format;
									// Set values and where args are merged into one dictionary. A
									// where arg named like @__set0 would be a duplicate key, so
									// ToDictionary would throw and the write would return false.
									args = c.fields.Values.Select((v, i) => new KeyValuePair<string, object>("@__set" + i, v)).Concat(c.where.args).ToDictionary(o => o.Key, o => o.Value);
								}
								else
									cmd.CommandText = c.tablename;
								AddParameters(cmd, args);
								cmd.ExecuteNonQuery();
							}
						}
						// Reached only if every command succeeded. An exception skips Commit, and
						// disposing the uncommitted transaction rolls it back.
						tr.Commit();
					}
					return true;
				}
				catch (Exception ex)
				{
					DebugLog.WriteLines("[SimpleDBWriter]", ex.Message);
					return false;
				}
			}
		}

		// LinqDBAccess と同じ接続
		internal static DbConnection Open()
		{
			// The provider is looked up by its invariant name from AppSettings.
			var cn = DbProviderFactories.GetFactory(AppSettings.Default.ProviderName).CreateConnection();
			cn.ConnectionString = AppSettings.Default.ConnectionString;
			cn.Open();
			return cn;
		}

		internal static void AddParameters(DbCommand cmd, Dictionary<string, object> args)
		{
			foreach (var kv in args)
			{
				var p = cmd.CreateParameter();
				p.ParameterName = kv.Key;
				// A null value becomes DBNull.Value so it is written as SQL NULL.
				p.Value = kv.Value ?? DBNull.Value;
				cmd.Parameters.Add(p);
			}
		}
	}
}
