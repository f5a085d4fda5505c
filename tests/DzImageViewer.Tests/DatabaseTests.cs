/*
 * Exercises the SimpleDBAccess writer and reader and the LINQ views against a fresh TestDatabase
 * in each test. Helpers insert raw picture rows, replay the two-command patient save (insert the
 * code when no live row has it, then update that row) and run a LINQ query through LinqDBAccess.
 * The tests check the patient and calendar views, that a failing command undoes the whole command
 * list, and that an UPDATE touches only the rows its where clause selects.
 */
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DzImageViewer.Tests
{
    public class DatabaseTests
    {
        static void AddPicture(string code, DateTime? captured, bool trash = false)
        {
            // Only the code, capture date, file name and trash flag are set; a null code or date
            // is passed as the parameter value as it stands.
            Assert.True(TestDatabase.Sql("INSERT INTO tbl_pictures_information (col_patient_code, col_capture_date, col_file_physical_name, col_is_trash) VALUES (@code, @date, 'p.jpg', @trash)",
                new Dictionary<string, object> { { "@code", code }, { "@date", captured }, { "@trash", trash } }));
        }

        // the statements PatientInfoEditWindow.SavePatientInfo writes
        static bool SavePatient(string code, string family, string first, int? gender)
        {
            var w = new SimpleDBWriter();
            var c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.INSERT;
            // For this INSERT the tablename holds a whole SQL statement; the NOT EXISTS guard
            // makes a second save of the same code insert nothing, so the UPDATE below edits the
            // one live row.
            c.tablename = "INSERT INTO tbl_patients_information (col_code) SELECT @code WHERE NOT EXISTS (SELECT * FROM tbl_patients_information WHERE col_code = @code AND col_delete_flag = 0)";
            c.fields.Add("@code", code);
            w.CommandList.Add(c);
            c = w.NewCommand();
            c.kind = SimpleDBWriter.CommandKind.UPDATE;
            c.tablename = "tbl_patients_information";
            c.fields.Add("col_family_name", family);
            c.fields.Add("col_first_name", first);
            c.fields.Add("col_gender_flag", gender);
            c.fields.Add("col_birth_date", new DateTime(1980, 5, 1));
            // The where arguments are kept apart from the set fields; only rows with this code and
            // delete flag 0 are updated.
            c.where.format = "col_code = @code AND col_delete_flag = 0";
            c.where.args.Add("@code", code);
            w.CommandList.Add(c);
            return w.DoWrite();
        }

        static T Read<T>(LinqDBAccess.CBFunc f) where T : class
        {
            // DoAccess returns object; the as cast gives null when the callback's result is of
            // another type.
            return new LinqDBAccess { cbfunc = f }.DoAccess() as T;
        }

        [Fact]
        public void SavedPatientIsListedWithItsPictureCountAndPicturesWithoutCodeFallInTheNullRow()
        {
            using (new TestDatabase())
            {
                Assert.True(SavePatient("P001", "山田", "花子", 1));
                Assert.True(SavePatient("P001", "山田", "太郎", 0));     // saving again updates, no second row
                // Six pictures: one dated, one undated, one in the trash, and three whose codes
                // match no live patient (null, empty and X9).
                AddPicture("P001", new DateTime(2024, 3, 5, 10, 0, 0));
                AddPicture("P001", null);
                AddPicture("P001", null, trash: true);
                AddPicture(null, new DateTime(2024, 3, 6));
                AddPicture("", null);
                AddPicture("X9", null);                                // a code that no patient has

                var rows = Read<List<VPatientsPictureStatus>>(ctx => ctx.GetTable<VPatientsPictureStatus>().Where(t => !t.DeletFlag).ToList());
                // Three rows: P001, a row with a null code and X9.
                Assert.Equal(3, rows.Count);
                var p = rows.Single(t => t.Code == "P001");
                // The trashed picture is not counted, so P001 has its dated and undated pictures
                // only.
                Assert.Equal(2, p.PicturesNum);
                Assert.Equal("太郎", p.FirstName);
                Assert.Equal(0, p.GenderFlag);
                // The null-code row counts both the null and the empty-string code, so empty codes
                // fold into it.
                Assert.Equal(2, rows.Single(t => t.Code == null).PicturesNum);
                // A code that no patient has still gets a row of its own.
                Assert.Equal(1, rows.Single(t => t.Code == "X9").PicturesNum);

                var pic = Read<List<VPicturesInformation>>(ctx => ctx.GetTable<VPicturesInformation>().Where(t => t.PatientCode == "P001" && t.CaptureDate != null).ToList()).Single();
                // _FullName joins family then first name with a space; _FullNameEn puts the first
                // name first.
                Assert.Equal("山田 太郎", pic._FullName);
                Assert.Equal("太郎 山田", pic._FullNameEn);
                // Born in May 1980 and photographed in March 2024, the birthday has not yet come
                // that year, so the age is 2024 - 1980 - 1 = 43.
                Assert.Equal(43, pic.Age);
                // Only the trashed picture appears in the trash view.
                Assert.Single(Read<List<VPicturesInformation_Trash>>(ctx => ctx.GetTable<VPicturesInformation_Trash>().Where(t => !t.DeletFlag).ToList()));
            }
        }

        [Fact]
        public void CalendarHasYearMonthAndDayRowsAndOneRowForPicturesWithoutDate()
        {
            using (new TestDatabase())
            {
                AddPicture(null, new DateTime(2023, 12, 31, 23, 59, 0));
                AddPicture(null, new DateTime(2024, 1, 2, 8, 0, 0));
                AddPicture(null, new DateTime(2024, 1, 2, 9, 0, 0));
                AddPicture(null, null);

                var rows = Read<List<VDatesPictureStatus>>(ctx => ctx.GetTable<VDatesPictureStatus>().ToList());
                // Keys are empty for undated pictures, yyyy for a year, yyyyMM for a month and
                // yyyyMMdd for a day; the 23:59 picture stays on its own day rather than rolling
                // over.
                Assert.Equal(new[] { "", "2023", "202312", "20231231", "2024", "202401", "20240102" }, rows.Select(t => t.Key).OrderBy(t => t));
                var day = rows.Single(t => t.Key == "20240102");
                // TemplateSelectKey 3 marks a day row; the two pictures taken at different hours
                // on that day are counted together.
                Assert.Equal((3, 2024, 1, 2, 2), (day.TemplateSelectKey, day.Year, day.Month, day.Day, day.PicturesNum));
                // Year rows use key 1 and count the pictures of all their days.
                Assert.Equal((1, 2), (rows.Single(t => t.Key == "2024").TemplateSelectKey, rows.Single(t => t.Key == "2024").PicturesNum));
                // The one undated picture lands in the row with key 0 and an empty Key.
                Assert.Equal((0, 1), (rows.Single(t => t.Key == "").TemplateSelectKey, rows.Single(t => t.Key == "").PicturesNum));
            }
        }

        [Fact]
        public void WriterRollsBackTheWholeListWhenOneCommandFails()
        {
            using (new TestDatabase())
            {
                var w = new SimpleDBWriter();
                var c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.INSERT;
                // The first command would succeed on its own; the second fails because its table
                // does not exist.
                c.tablename = "INSERT INTO tbl_category_masters (col_code, col_name) VALUES (@code, 'x')";
                c.fields.Add("@code", 7);
                w.CommandList.Add(c);
                c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.SqlUpdate;
                c.tablename = "UPDATE no_such_table SET a = 1";
                w.CommandList.Add(c);
                // DoWrite reports the failure by returning false rather than throwing.
                Assert.False(w.DoWrite());

                var r = new SimpleDBReader { tablename = "tbl_category_masters" };
                // The insert of code 7 was undone with the failed command, so the table is empty.
                Assert.Equal(0, r.DoRead().Rows.Count);
                // Reading a table that does not exist yields null rather than an exception.
                Assert.Null(new SimpleDBReader { tablename = "no_such_table" }.DoRead());
            }
        }

        [Fact]
        public void UpdateSetsOnlyTheRowsItsWhereNames()
        {
            using (new TestDatabase())
            {
                AddPicture("A", null);
                AddPicture("B", null);
                var w = new SimpleDBWriter();
                var c = w.NewCommand();
                c.kind = SimpleDBWriter.CommandKind.UPDATE;
                c.tablename = "tbl_pictures_information";
                c.fields.Add("col_comment", "note");
                c.fields.Add("col_patient_code", "C");
                // Both set fields change on the matching row, including the column the where
                // clause names; row A keeps a null comment.
                c.where.format = "col_patient_code = @code";
                c.where.args.Add("@code", "B");
                w.CommandList.Add(c);
                Assert.True(w.DoWrite());

                var r = new SimpleDBReader { tablename = "tbl_pictures_information" };
                r.fields.Add("col_patient_code");
                r.fields.Add("col_comment");
                // Selecting on the comment finds just the one updated row, now carrying code C.
                r.where.format = "col_comment IS NOT NULL";
                var dt = r.DoRead();
                Assert.Equal(1, dt.Rows.Count);
                Assert.Equal("C", dt.Rows[0][0]);
            }
        }
    }
}
