/*
 * Imports a headerless four-column CSV into tbl_category_masters. The columns are change
 * classification, code, name and kana name. The file's encoding is detected first, with Shift_JIS
 * as the fallback. Valid rows are collected by code, each code is checked against the non-deleted
 * codes already stored, and one UPDATE or INSERT per code is queued in a single SimpleDBWriter.
 * The result is the counts added, updated and skipped, or null on any failure, after which the
 * caller is asked to refresh its tab data.
 */
using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Ude;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// CategoryMasterImportWindow.xaml の相互作用ロジック
    /// CSV (ヘッダーなし: 変更区分、分類コード、分類名、分類名かな) を tbl_category_masters に取り込む
    /// </summary>
    public partial class CategoryMasterImportWindow : Window
    {
        #region publicメソッド
        public static void DoImport(Func<string, object, object> func)
        {
            new CategoryMasterImportWindow(func).ShowDialog();
        }
        #endregion

        private Func<string, object, object> _func;

        public CategoryMasterImportWindow(Func<string, object, object> func)
        {
            InitializeComponent();
            _func = func;
        }

        #region イベント
        private void buttonFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = TextResources.s024_c02_no0001;
            // The file filter comes from the resource shared with another CSV dialog.
            dlg.Filter = TextResources.s008_c02_no0002; //CSV/TXTファイル (*.csv;*.txt)|*.csv;*.txt
            if (dlg.ShowDialog() == true)
            {
                textBlockFile.Text = dlg.FileName;
                buttonOK.IsEnabled = true;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string csv = textBlockFile.Text;
            var num = WaitWindow.DoWait(new WaitWindow.WaitParams()
            {
                title = Title,
                caption = TextResources.s024_c03_no0001,
                func = o => Import(csv)
            }) as int[];
            // Import returns null on any failure. Otherwise num holds added, updated and skipped
            // counts in that order.
            if (num != null)
            {
                MessageBox.Show(string.Format(TextResources.s024_c03_no0002, num[0], num[1], num[2]), Title, MessageBoxButton.OK, MessageBoxImage.Information);
                _func("RefreshTabData", null);
            }
            else
                MessageBox.Show(TextResources.s024_c04_no0001, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
        #endregion

        #region 取り込み
        /// <summary>
        /// The update touches only non-deleted rows for the code, matching the codes list used to
        /// choose between UPDATE and INSERT.
        /// </summary>
        private const string UpdateSql = "UPDATE tbl_category_masters SET col_change_classification = @cc, col_name = @name, col_name_kana = @kana WHERE col_code = @code AND col_delete_flag = 0";
        private const string InsertSql = "INSERT INTO tbl_category_masters (col_change_classification, col_code, col_name, col_name_kana) VALUES (@cc, @code, @name, @kana)";

        // { 追加数, 更新数, スキップした行数 } (失敗時は null)
        private static int[] Import(string csv)
        {
            try
            {
                // 文字コード判定 (判定できなければ Shift_JIS)
                string charset;
                using (var fs = File.OpenRead(csv))
                {
                    var detector = new CharsetDetector();
                    detector.Feed(fs);
                    detector.DataEnd();
                    // The detector consumes the whole stream. A null Charset means detection
                    // failed, and Shift_JIS is used instead.
                    charset = detector.Charset ?? "shift_jis";
                }

                // 同じコードの行は後の行を採る
                var rows = new Dictionary<int, string[]>();
                int skip = 0;
                // Quoted fields are honoured, so a name containing a comma is kept as one field.
                using (var parser = new TextFieldParser(csv, Encoding.GetEncoding(charset)) { TextFieldType = FieldType.Delimited, Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true })
                {
                    while (!parser.EndOfData)
                    {
                        string[] f = parser.ReadFields();
                        int cc, code;
                        // A row is valid only with exactly four fields and integer values in the
                        // first two. Anything else, including a blank-field line, counts as
                        // skipped. A repeated code overwrites the earlier row. Example: rows with
                        // codes 1, 2, 2 plus one bad line give two entries and skip = 1.
                        if (f.Length == 4 && int.TryParse(f[0], out cc) && int.TryParse(f[1], out code)) rows[code] = f;
                        else skip++;
                    }
                }

                var codes = new LinqDBAccess()
                {
                    cbfunc = ctx => ctx.GetTable<CategoryMasters>().Where(t => !t.DeletFlag).Select(t => t.Code).ToList()
                }.DoAccess() as List<int>;
                // If the existing codes cannot be read, nothing is written.
                if (codes == null) return null;

                SimpleDBWriter w = new SimpleDBWriter();
                int add = 0;
                foreach (var row in rows)
                {
                    SimpleDBWriter.Command c = w.NewCommand();
                    c.kind = SimpleDBWriter.CommandKind.SqlUpdate;
                    // A code present only on deleted rows is not in codes, so it gets a fresh
                    // INSERT. Continuing the example, if code 1 exists, code 2 is inserted: add =
                    // 1, updated = 1, skipped = 1.
                    c.tablename = codes.Contains(row.Key) ? UpdateSql : InsertSql;
                    if (c.tablename == InsertSql) add++;
                    // The value already passed TryParse, so int.Parse cannot fail here.
                    c.fields.Add("@cc", int.Parse(row.Value[0]));
                    c.fields.Add("@code", row.Key);
                    c.fields.Add("@name", row.Value[2]);
                    c.fields.Add("@kana", row.Value[3]);
                    w.CommandList.Add(c);
                }
                // The counts are returned only if DoWrite succeeds, since all commands go through
                // one DoWrite call.
                return w.DoWrite() ? new[] { add, rows.Count - add, skip } : null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLines("[CategoryMasterImportWindow]", ex.Message);
                return null;
            }
        }
        #endregion
    }
}
