/*
 * Runs a caller-supplied callback against a newly opened connection wrapped in a LINQ to SQL
 * context, one call at a time per process under a shared lock. While the callback runs, a static
 * SQLite event handler rewrites SQL Server style command text into SQLite equivalents. The context
 * also stamps entity times on submit. Any exception is logged and returned as null.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using System;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	public static class DBLockClass
	{
		/// <summary>
		/// Shared by every DoAccess call; it also serializes adding and removing the static Changed
		/// handler.
		/// </summary>
		public static Object DBLockObject = new Object();
	}

	public class LinqDBAccess
	{
		private class LogWriter : TextWriter
		{
			public LogWriter() { DebugLog.WriteLines("[LinqDBAccess]"); }
			public override System.Text.Encoding Encoding { get { return null; } }
			public override void WriteLine(string value) { DebugLog.WriteLines(value); }
		}

		public class CustomDataContext : System.Data.Linq.DataContext
		{
			public CustomDataContext(System.Data.IDbConnection connection) : base(connection) { }
			/// <summary>
			/// Inserts get both timestamps set to one local time, and updates refresh only
			/// UpdatedAt, before the base class writes the changes.
			/// </summary>
			public override void SubmitChanges(System.Data.Linq.ConflictMode failureMode)
			{
				foreach (var entity in this.GetChangeSet().Inserts.OfType<ITimeStamp>())
				{
					entity.CreatedAt = entity.UpdatedAt = DateTime.Now;
				}
				foreach (var entity in this.GetChangeSet().Updates.OfType<ITimeStamp>())
				{
					entity.UpdatedAt = DateTime.Now;
				}
				base.SubmitChanges(failureMode);
			}
		}

		public delegate Object CBFunc(CustomDataContext ctx);
		public CBFunc cbfunc { get; set; }
		public Object DoAccess()
		{
			lock(DBLockClass.DBLockObject)
			{
				// 「SQLite for ADO.NET」ライブラリは、完全な LINQ to SQL をサポートしていない。
				// よって、以下のような非互換置換を行う。
				SQLiteConnection.Changed += SQLiteConnection_Changed;
				try
				{
					var dbfac = System.Data.Common.DbProviderFactories.GetFactory(AppSettings.Default.ProviderName);
					using (var cn = dbfac.CreateConnection())
					{
						cn.ConnectionString = AppSettings.Default.ConnectionString;
						cn.Open();

						using (var ctx = new CustomDataContext(cn))
						{
							// cbfunc must be set beforehand; the context and connection are
							// disposed as soon as it returns its result.
							return cbfunc(ctx);
						}
					}
				}
				catch (Exception ex)
				{
					DebugLog.WriteLines("[LinqDBAccess]", ex.Message);
					return null;
				}
				finally
				{
					SQLiteConnection.Changed -= SQLiteConnection_Changed;
				}
			}
		}

		private static void SQLiteConnection_Changed(object sender, ConnectionEventArgs e)
		{
			if (e.EventType != SQLiteConnectionEventType.NewDataReader) return;
			if (e.Command == null) return;

			string strSrc = e.Command.CommandText;
			// The CONVERT form is replaced before bare SCOPE_IDENTITY(), otherwise the text would
			// be left as CONVERT(Int,last_insert_rowid()).
			string strDst = strSrc.Replace("\r\n\r\nSELECT", "\r\n;\r\nSELECT")	// INSERTのIdを取得、;で区切ることで複文実行可能
								  .Replace("CONVERT(Int,SCOPE_IDENTITY())", "last_insert_rowid()")
								  .Replace("@@ROWCOUNT", "changes()")								// 影響を受けた行数を取得
								  .Replace("SCOPE_IDENTITY()", "last_insert_rowid()");
			e.Command.CommandText = strDst;
		}
	}
}
