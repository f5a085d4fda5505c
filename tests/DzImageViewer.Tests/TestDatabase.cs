using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.Collections.Generic;
using System.IO;

// the settings are process-wide: one test at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DzImageViewer.Tests
{
    /// <summary>
    /// A new data folder with the database made by schema.sql, as the program's start makes it.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// A new folder for every instance, so tests never share a database or images.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dziv-" + Guid.NewGuid().ToString("N"));

        public TestDatabase()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Images"));
            // Must be set before Sql runs the schema, since the writer connects with this setting.
            AppSettings.Default["ConnectionString"] = "Data Source=" + Path.Combine(Folder, "DzImageViewer.db");
            AppSettings.Default["ImageFileDir"] = Path.Combine(Folder, "Images");
            string schema;
            // The schema is a resource of the program's assembly. If it is missing, the null
            // stream makes StreamReader throw.
            using (var s = typeof(AppSettings).Assembly.GetManifestResourceStream("schema.sql"))
                schema = new StreamReader(s).ReadToEnd();
            if (!Sql(schema))
                throw new InvalidOperationException("schema.sql failed");
        }

        // one SqlUpdate command with its parameters, as the program writes
        public static bool Sql(string sql, Dictionary<string, object> args = null)
        {
            var w = new SimpleDBWriter();
            var c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.SqlUpdate;
            c.tablename = sql;
            foreach (var kv in args ?? new Dictionary<string, object>())
                c.fields.Add(kv.Key, kv.Value);
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database file open, so they are cleared
            // first. If the folder is still in use, it is left behind.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
