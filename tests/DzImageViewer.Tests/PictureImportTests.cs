/*
 * Drives PictureImporter against a TestDatabase with the smallest QuickTime movie the metadata
 * reader accepts, then checks the rows in tbl_pictures_information and the copies in the image
 * folder. Atom and BE write big-endian QuickTime structures, and WriteMovie places one in the test
 * folder with a chosen creation time. The tests cover a single import, skipping a file already
 * registered, failing unreadable or missing files, and importing again after the row is marked
 * deleted.
 */
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DzImageViewer.Tests
{
    public class PictureImportTests
    {
        static byte[] Atom(string type, params byte[][] content)
        {
            var body = content.SelectMany(o => o).ToArray();
            // The size is 8 plus the body, made big-endian by reversing the little-endian
            // BitConverter bytes.
            return BitConverter.GetBytes(8 + body.Length).Reverse().Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        static byte[] BE(params long[] values)
        {
            // Each value is cut to 32 bits before it is written.
            return values.SelectMany(v => BitConverter.GetBytes((uint)v).Reverse()).ToArray();
        }

        // the smallest QuickTime movie ExifUtils reads as a movie: ftyp, moov (mvhd with its creation time, trak/mdia/hdlr "vide")
        static string WriteMovie(string folder, string name, DateTime created)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, Atom("ftyp", Encoding.ASCII.GetBytes("qt  "), BE(0), Encoding.ASCII.GetBytes("qt  "))
                .Concat(Atom("moov",
                    Atom("mvhd", BE(0, (long)(created - new DateTime(1904, 1, 1)).TotalSeconds, 0, 600, 600)),
                    Atom("trak", Atom("mdia", Atom("hdlr", BE(0), Encoding.ASCII.GetBytes("mhlrvide")))))).ToArray());
            return path;
        }

        static System.Data.DataTable Rows()
        {
            return new SimpleDBReader { tablename = "tbl_pictures_information" }.DoRead();
        }

        [Fact]
        public void ImportCopiesTheFileAndInsertsItsRow()
        {
            using (var db = new TestDatabase())
            {
                var path = WriteMovie(db.Folder, "CIMG0001.MOV", new DateTime(2024, 3, 5, 10, 20, 30));

                var r = new PictureImporter().Import(new[] { path });

                // The counters are compared in the order import, skip, fail.
                Assert.Equal(new[] { 1, 0, 0 }, new[] { r.num_import, r.num_skip, r.num_fail });
                var row = Rows().Rows.Cast<System.Data.DataRow>().Single();
                Assert.Equal("CIMG0001.MOV", row["col_file_original_name"]);
                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), Convert.ToDateTime(row["col_capture_date"]));
                Assert.True(Convert.ToBoolean(row["col_is_movie"]));
                Assert.Equal(new FileInfo(path).Length, Convert.ToInt64(row["col_file_size"]));
                // A SHA-256 hash written in hex is 64 characters long.
                Assert.Equal(64, ((string)row["col_file_sha256_hash"]).Length);
                // The copy lives in ImageFileDir under the stored physical name, which the test
                // does not assume equals the original name.
                var copy = Path.Combine(AppSettings.Default.ImageFileDir, (string)row["col_file_physical_name"]);
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(copy));
            }
        }

        [Fact]
        public void RegisteredFilesAreSkippedUnlessDeletedAndNonPicturesFail()
        {
            using (var db = new TestDatabase())
            {
                var path = WriteMovie(db.Folder, "A.MOV", new DateTime(2024, 3, 5));
                var garbage = Path.Combine(db.Folder, "B.MOV");
                File.WriteAllText(garbage, "not a movie");
                new PictureImporter().Import(new[] { path });

                var r = new PictureImporter().Import(new[] { path, garbage, Path.Combine(db.Folder, "missing.MOV") });
                // The registered movie is skipped, and both the non-movie and the missing file
                // count as failures.
                Assert.Equal(new[] { 0, 1, 2 }, new[] { r.num_import, r.num_skip, r.num_fail });

                Assert.True(TestDatabase.Sql("UPDATE tbl_pictures_information SET col_delete_flag = 1"));
                // Once every row is flagged deleted, the same file imports again as a new row and
                // a second copy, as the next two checks show.
                Assert.Equal(1, new PictureImporter().Import(new[] { path }).num_import);
                Assert.Equal(2, Rows().Rows.Count);
                Assert.Equal(2, Directory.GetFiles(AppSettings.Default.ImageFileDir).Length);
            }
        }
    }
}
