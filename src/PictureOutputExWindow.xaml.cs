/*
 * Shows a dialog that edits image export settings and, when picture IDs are supplied, exports
 * those pictures to disk. The settings live in a PictureOutputParams object that is filled from
 * and saved back to UserSettings through reflection. The window holds two copies: one bound to the
 * controls and one snapshot of what was last saved, and comparing them turns the Apply button on
 * or off. An example file name next to the format box is rebuilt on every edit by a converter that
 * uses the same tokenizer as the export. On Execute, the export runs through WaitWindow and writes
 * each image under a numbered unique name via a temporary file, with optional anonymization, EXIF
 * removal, DICOM conversion, patient folders and CSV files, and the window then reports the counts
 * or the first error.
 */
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// PictureOutputExWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureOutputExWindow : Window
    {
        /// <summary>
        /// Number of image files written by the last export. It is copied from the worker result
        /// even when the export failed, so it counts files written before the error, and it stays 0
        /// if the window is closed without executing.
        /// </summary>
        internal int picnum { get; private set; } = 0;

        /// <summary>
        /// A null items argument opens a settings-only window: Execute and Apply are hidden and OK
        /// is shown. With a non-empty list, the first ID's record supplies realistic values for the
        /// example file name, and the query's Single requires exactly one matching undeleted
        /// record.
        /// </summary>
        public PictureOutputExWindow(IEnumerable<int> items = null)
        {
            InitializeComponent();

            _items = items;
            if (_items == null)
            {
                btExec.Visibility = btApply.Visibility = Visibility.Collapsed;
                btOK.Visibility = Visibility.Visible;
            }

            VPicturesInformation picinfo = null;
            if (_items != null && _items.Count() > 0)
            {
                // ファイル名変数の代表値として表示中の対象の画像情報を使う
                var linq = new LinqDBAccess()
                {
                    cbfunc = ctx => ctx.GetTable<VPicturesInformation>()
                                .Where(t => t.Id == items.First() && !t.DeletFlag)
                                .Single()
                };
                // If DoAccess returns anything other than a VPicturesInformation, picinfo stays
                // null and the example falls back to placeholder values.
                picinfo = linq.DoAccess() as VPicturesInformation;
            }

            // ファイル名書式欄にバインドする画像サンプルファイル名表示欄のコンバータを作る
            lbExampleFileBaseName.SetBinding(ContentControl.ContentProperty,
                new Binding("Text") { Source = tbFileFormatString, Mode = BindingMode.OneWay, Converter = GetExampleFileNameConverter(picinfo) });

            // The two copies are loaded separately so they are distinct instances: _pop is edited
            // through the bindings while _pop0 keeps the saved state. Sharing one reference would
            // make them always compare equal and leave Apply disabled.
            _pop0 = LoadPictureOutputParams();
            _pop = LoadPictureOutputParams();
            // The example converter reads DataContext at conversion time to decide the extension,
            // so it picks up this object even though its binding was created earlier.
            DataContext = _pop;
        }

        /// <summary>
        /// 出力処理を実行する。出力した画像ファイルの数を返す。
        /// </summary>
        /// <param name="items">出力対象の撮影画像ID</param>
        /// <returns>出力した画像ファイルの数</returns>
        public static int DoOutput(IEnumerable<int> items)
        {
            // Blocks until the dialog closes, then returns the count that _DoOutput stored, or 0
            // if no export ran.
            var window = new PictureOutputExWindow(items);
            window.ShowDialog();
            return window.picnum;
        }

        /// <summary>
        /// IDs of the pictures to export. Null means settings-only mode.
        /// </summary>
        private IEnumerable<int> _items = null;

        /// <summary>
        /// Each property is paired by name with a UserSettings property prefixed "PictureOutputEx",
        /// so OutputPath maps to PictureOutputExOutputPath. A property added here without a
        /// matching setting makes GetProperty return null, and the load and save loops then throw.
        /// The class raises no change notifications, which is why some handlers refresh bindings by
        /// hand.
        /// </summary>
        internal class PictureOutputParams
        {
            public String OutputPath { get; set; }
            public String FileNameFormatString { get; set; }
            public Boolean CreateOutputFolder { get; set; }
            public Boolean CreatePatientFolder { get; set; }
            public Boolean OutputWholeCSV { get; set; }
            public Boolean OutputEachCSV { get; set; }
            public Boolean AnonymizePatient { get; set; }
            public Boolean RemovePrivateExifData { get; set; }
            public Boolean OutputDicom { get; set; }
            public string DicomSpecificCharacterSet { get; set; }
        }

        /// <summary>
        /// Snapshot of the last saved settings, used only by ComparePictureOutputParams to decide
        /// whether Apply is enabled.
        /// </summary>
        private PictureOutputParams _pop0;
        private PictureOutputParams _pop;

        /// <summary>
        /// Copies every setting into a new instance, converting each stored value to the property's
        /// type with Convert.ChangeType.
        /// </summary>
        private PictureOutputParams LoadPictureOutputParams()
        {
            var pop = new PictureOutputParams();

            var us = UserSettings.Default;
            var ust = us.GetType();
            foreach (var propInfo in pop.GetType().GetProperties())
            {
                var o = ust.GetProperty("PictureOutputEx" + propInfo.Name).GetValue(us);
                propInfo.SetValue(pop, Convert.ChangeType(o, propInfo.PropertyType));
            }
            return pop;
        }

        /// <summary>
        /// Writes every property back to its setting and calls Save once, after all values have
        /// been copied.
        /// </summary>
        private void SavePictureOutputParams(PictureOutputParams pop)
        {
            var us = UserSettings.Default;
            var ust = us.GetType();
            foreach (var propInfo in pop.GetType().GetProperties())
            {
                var o = Convert.ChangeType(propInfo.GetValue(pop), propInfo.PropertyType);
                ust.GetProperty("PictureOutputEx" + propInfo.Name).SetValue(us, o);
            }
            us.Save();
        }

        /// <summary>
        /// Returns false at the first property whose two values differ by Equals, and true only if
        /// every property matches.
        /// </summary>
        private bool ComparePictureOutputParams(PictureOutputParams pop1, PictureOutputParams pop2)
        {
            foreach (var propInfo in typeof(PictureOutputParams).GetProperties())
            {
                var o1 = Convert.ChangeType(propInfo.GetValue(pop1), propInfo.PropertyType);
                var o2 = Convert.ChangeType(propInfo.GetValue(pop2), propInfo.PropertyType);
                if (!o1.Equals(o2)) return false;
            }
            return true;
        }

        /// <summary>
        /// Counters and the first caught exception from the worker, handed back through WaitWindow
        /// so the dialog can report them.
        /// </summary>
        private class func_results
        {
            public int picnum = 0;
            public int foldernum = 0;
            public int csvnum = 0;
            public int skipnum = 0;
            public Exception e = null;
        }

        /// <summary>
        /// Runs the export through WaitWindow, then shows either a summary or an error message and
        /// closes the window in both cases.
        /// </summary>
        private void _DoOutput()
        {
            var waitParams = new WaitWindow.WaitParams()
            {
                title = Title,
                func = (o => { return func(_items, _pop); })
            };
            var result = WaitWindow.DoWait(waitParams) as func_results;
            if (result.e == null)
            {
                // The four combinations of the folder and CSV options each select their own
                // summary text. For example, folders off and CSV on selects no1002. Every format
                // is given foldernum, picnum and csvnum as arguments 0, 1 and 2.
                var folder = _pop.CreateOutputFolder || _pop.CreatePatientFolder;
                var csv = _pop.OutputWholeCSV || _pop.OutputEachCSV;
                var fmt = !folder && !csv ? TextResources.s006_c03_no1001
                        : !folder && csv ? TextResources.s006_c03_no1002
                        : folder && !csv ? TextResources.s006_c03_no1003
                        : TextResources.s006_c03_no1004;
                MessageBox.Show(String.Format(fmt, result.foldernum, result.picnum, result.csvnum), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                string message;
                // Exact type comparison rather than an is test, so subclasses of these exceptions
                // get the generic message.
                if (result.e.GetType() == typeof(UnauthorizedAccessException))      // ファイルが使用中、ファイルに対するアクセス権が無い等
                {
                    message = TextResources.s006_c04_no0001;
                }
                else if (result.e.GetType() == typeof(PathTooLongException))        // パス長が制限を超える等
                {
                    message = TextResources.s006_c04_no0002;
                }
                else if (result.e.GetType() == typeof(DicomUtils.CreateDicomDataException)) // DICOMオブジェクト生成時にエラー
                {
                    message = TextResources.s006_c04_no0004;
                }
                else
                {
                    message = TextResources.s006_c04_no0003;                // その他（上記以外）
                }
                MessageBox.Show(message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Taken even after an error, so it reflects the files written before the failure.
            picnum = result.picnum;
            Close();
        }

        /// <summary>
        /// One segment of a generated base name. The replace flag marks text that came from a
        /// variable and is highlighted in the example. The valid flag is set only on the first
        /// segment and records whether the whole format string parsed cleanly.
        /// </summary>
        private class CreateFileBaseNameResult
        {
            public string text;
            public bool valid;
            public bool replace = false;
        }

        /// <summary>
        /// The percent sign must stay first: EncodeInvalidFileNameChars replaces characters in this
        /// order, so encoding % before the others keeps the % it inserts for later characters from
        /// being encoded again. For example, "a/b" becomes "a%2Fb".
        /// </summary>
        private const string InvalidFileNameChars = "%\\/:*?\"<>|";

        /// <summary>
        /// Performs the whole export and never throws: any exception ends the loop and is returned
        /// in the result. Files already written stay in place.
        /// </summary>
        private func_results func(IEnumerable<int> items, PictureOutputParams pop)
        {
            var r = new func_results();

            var outpath = pop.OutputPath;
            // This timestamp names the export folder and the whole-export CSV, and it also
            // prefixes anonymized patient IDs.
            var now = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Real patient codes in order of first appearance. A code's index gives its anonymized
            // number.
            var plist = new List<string>();     // 出力対象の患者ID配列
            var csv_contents = new StringBuilder(); // 全画像を対象としたCSV出力用バッファ

            try
            {
                if (pop.CreateOutputFolder)
                {
                    // If a folder with this timestamp already exists, the loop waits one second
                    // and takes a new timestamp, so the retry gets a different name. The new value
                    // of now also feeds the anonymized IDs and the CSV name.
                    for (; ; )  // 作成済みの旧エクスポートフォルダと日時が衝突する場合に備えてリトライ
                    {
                        var path = Path.Combine(outpath, AppSettings.Default.ProductName + "_export_" + now);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                            r.foldernum++;
                            outpath = path;
                            break;
                        }
                        Thread.Sleep(1000); now = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                }
                // IDs are processed from the last one in the list back to the first.
                foreach (var id in items.Reverse())     // 先頭から逆順で処理して通番の新旧の向きを合わせる
                {
                    // Each record is queried separately, and Single requires exactly one undeleted
                    // row with that ID.
                    var item = new LinqDBAccess()
                    {
                        cbfunc = ctx => ctx.GetTable<VPicturesInformation>()
                                .Where(t => t.Id == id && !t.DeletFlag)
                                .Single()
                    }.DoAccess() as VPicturesInformation;

                    // PixelLength を正規化する
                    ExifUtils.NormalizePixelLength(item);

                    // Dicomエクスポートで、DICOM出力できない画像は飛ばす
                    if (pop.OutputDicom && !DicomUtils.CheckDicom(item))
                    {
                        // Pictures that cannot be converted to DICOM are only counted in skipnum;
                        // no file or CSV row is produced for them.
                        r.skipnum++;
                        continue;
                    }

                    // A missing patient code is treated as an empty string, which the
                    // anonymization, folder and CSV steps all rely on.
                    var pid = item.PatientCode ?? "";

                    // 匿名化する
                    if (pop.AnonymizePatient)
                    {
                        // The same real code always maps to the same ID within one export. The ID
                        // is the 14-digit timestamp followed by a 5-digit number, so the second
                        // distinct patient gets the suffix 00002. Names and birth date are cleared
                        // even when the code is empty.
                        if (pid.Length > 0)     // PatientIDが空なら匿名化しない
                        {
                            var x = plist.IndexOf(pid);
                            if (x < 0)
                            {
                                x = plist.Count;
                                plist.Add(pid);
                            }
                            pid = String.Format("{0}{1:D5}", now, x + 1);
                        }
                        item.FamilyName = item.FirstName = item.FamilyNameKana = item.FirstNameKana = null;
                        item.BirthDate = null;
                    }

                    // ファイル名用の患者IDを確定する
                    item.PatientCode = pid;

                    var folder = outpath;

                    // 患者ID別のフォルダに格納するかどうか
                    if (pop.CreatePatientFolder)
                    {
                        // The patient ID is encoded so it is usable as a folder name, so "A/1"
                        // becomes "A%2F1", and a leading space or a trailing space or period is
                        // replaced. Pictures with an empty ID share one fixed folder.
                        var name = pid.Length > 0 ? NormalizeFileName(EncodeInvalidFileNameChars(pid)) : "Folder without Patient ID";
                        folder = Path.Combine(outpath, name);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                            r.foldernum++;
                        }
                    }

                    // Only a leading space is normalized here, because the serial number and
                    // extension are appended after the base name.
                    var filebase = NormalizeFileName(CreateFileBaseName(pop.FileNameFormatString, pid, item.DoctorCode, item.CaptureDate), true, false);

                    // The file bytes come from ImagePath, while the extension comes from
                    // FilePhysicalName and is upper-cased.
                    var bytes = File.ReadAllBytes(item.ImagePath);
                    var ext = Path.GetExtension(item.FilePhysicalName).ToUpper();

                    // プライベートEXIF情報を除去する
                    if (pop.RemovePrivateExifData)
                        ExifUtils.RemovePrivateExifData(bytes, ext);

                    // DICOM フォーマットへの変換
                    if (pop.OutputDicom)
                    {
                        // DICOM output replaces both the bytes and the extension, so the serial
                        // search below checks for .DCM names.
                        bytes = DicomUtils.CreateDicomData(item, bytes, pop.DicomSpecificCharacterSet);
                        ext = ".DCM";
                    }

                    // ユニークなファイル名を確保してエクスポートさせる
                    string filename = null, fullpath = null;
                    // The serial restarts at 1 for each picture and advances past existing files.
                    // With base "P1_", the loop tries P1_00001.JPG, then P1_00002.JPG if the first
                    // exists.
                    for (var serial = 1; ; serial++)
                    {
                        filename = String.Format("{0}{1:D5}{2}", filebase, serial, ext); // 大文字表記で出力
                        fullpath = Path.Combine(folder, filename);

                        // 同名のファイルが存在したら次の番号付きのファイル名で
                        if (File.Exists(fullpath)) continue;

                        // 他プロセスが同名で作成中のファイルを誤って使わないよう、
                        // 一時ファイル名で作成して作り終えたらリネームする
                        var fullpath2 = fullpath + ".tmp";
                        File.WriteAllBytes(fullpath2, bytes);
                        System.IO.File.Move(fullpath2, fullpath);
                        r.picnum++;
                        break;
                    }

                    // CSVファイルとしてエクスポートする場合
                    if (pop.OutputWholeCSV || pop.OutputEachCSV)
                    {
                        // CSV columns in order: patient ID, doctor code, capture time,
                        // orientation, part, category, comment, file name without folder, gender,
                        // patient remark and age. An orientation other than 1, 3, 6 or 8,
                        // including null, is written as 1, so 5 becomes "1".
                        var contents = new[]{
                            pid,
                            item.DoctorCode ?? "",
                            item.CaptureDate?.ToString("yyyyMMddHHmmss") ?? "",
                            (new int?[] { 1, 3, 6, 8 }.Contains(item.Orientation) ? item.Orientation : 1).ToString(),
                            item.PartsNameText ?? "",
                            item.CategoryName ?? "",
                            item.Comment ?? "",
                            filename,
                            item.Gender ?? "",
                            item.PatientRemark ?? "",
                            item.Age?.ToString() ?? "",
                        };
                        // Every field is quoted, so commas inside a field do not split the column.
                        var csv = _OutputCsvContents(contents);

                        // 画像ファイル1つ毎にCSVファイル
                        if (pop.OutputEachCSV)
                        {
                            // The per-image CSV sits next to the image with the same name and a
                            // .csv extension. It is written to a .tmp file first, then any
                            // existing file is deleted and the temporary file is renamed into
                            // place.
                            var fullpath1 = Path.ChangeExtension(fullpath, ".csv");
                            var fullpath2 = fullpath1 + ".tmp";
                            System.IO.File.WriteAllText(fullpath2, String.Join(",", csv), Encoding.UTF8);
                            File.Delete(fullpath1);             // 存在したら削除
                            System.IO.File.Move(fullpath2, fullpath1);
                            r.csvnum++;
                        }

                        // 全画像まとめて1つのCSV
                        if (pop.OutputWholeCSV)
                            csv_contents.AppendLine(String.Join(",", csv));
                    }
                }

                // CSV出力
                if (pop.OutputWholeCSV)
                {
                    // The combined CSV is named after the timestamp and placed in outpath, which
                    // is the new export folder when one was created. It is written even when every
                    // picture was skipped, in which case it is empty.
                    var fullpath1 = Path.Combine(outpath, Path.ChangeExtension(now, ".csv"));
                    var fullpath2 = fullpath1 + ".tmp";
                    File.WriteAllText(fullpath2, csv_contents.ToString(), Encoding.UTF8);
                    File.Delete(fullpath1);                     // 存在したら削除
                    File.Move(fullpath2, fullpath1);
                    r.csvnum++;
                }
            }
            catch (UnauthorizedAccessException e)       // ファイルが使用中、ファイルに対するアクセス権が無い等
            {
                r.e = e;
            }
            catch (PathTooLongException e)              // パス長が制限を超える等
            {
                r.e = e;
            }
            catch (DicomUtils.CreateDicomDataException e)   // DICOMオブジェクト生成時にエラー
            {
                r.e = e;
            }
            catch (Exception e)
            {
                r.e = e;
            }

            return r;
        }

        /// <summary>
        /// Wraps each value in double quotes and doubles any inner quotes, so a"b becomes "a""b". A
        /// null value becomes "" because concatenating null yields an empty string.
        /// </summary>
        private List<string> _OutputCsvContents(params string[] src)
        {
            var r = new List<string>();

            foreach (var s in src)
            {
                r.Add("\"" + s?.Replace("\"", "\"\"") + "\"");
            }

            return r;
        }

        /// <summary>
        /// Joins the segment texts from _CreateFileBaseName into the plain base name used by the
        /// export.
        /// </summary>
        private string CreateFileBaseName(string fmt, string pid, string did, DateTime? dt)
        {
            return String.Concat(_CreateFileBaseName(fmt, pid, did, dt).Select(o => o.text));
        }

        /// <summary>
        /// Splits the format into literal and variable segments. Keys are case-sensitive, so %MM%
        /// is the month and %mm% the minute. A missing date yields zeros. For example,
        /// "A_%pid%_%did%" with pid "P/1" and did "D1" gives "A_", "P%2F1" (replace), "_" and "D1"
        /// (replace).
        /// </summary>
        private List<CreateFileBaseNameResult> _CreateFileBaseName(string fmt, string pid, string did, DateTime? dt)
        {
            var r = new List<CreateFileBaseNameResult>();

            var d = (dt?.ToString("yyyy MM dd HH mm ss") ?? "0000 00 00 00 00 00").Split(' ');
            var dict = new Dictionary<string, string>() {
                { "%pid%", pid ?? "" },
                { "%did%", did ?? "" },
                { "%YYYY%", d[0] },
                { "%MM%", d[1] },
                { "%DD%", d[2] },
                { "%hh%", d[3] },
                { "%mm%", d[4] },
                { "%ss%", d[5] },
            };

            var s = fmt ?? "";

            // 変数記号「%」は偶数個入力されていることを想定しています
            var valid = ((s.Length - s.Replace("%", "").Length) % 2) == 0;

            // The loop finds each pair of % signs. A known key emits the literal text before it
            // and its value, then scanning restarts on the remainder. An unknown pair marks the
            // format invalid and continues after its closing %. Because that % is consumed,
            // "a%b%pid%" never matches %pid% and yields "abpid".
            for (var i = 0; i < s.Length; )
            {
                i = s.IndexOf("%", i);      // 最初の%の位置
                if (i < 0) break;
                var n = i + 1;
                if (n >= s.Length) break;
                n = s.IndexOf("%", n);      // 次の%の位置
                if (n < 0) break;
                var v = s.Substring(i, n - i + 1);
                if (dict.ContainsKey(v))    // %~%がキーワードであるとき、%と%で挟まれた切れ端を変数文字列に置換え、%～%の新たな組がキーワードかを判定する
                {
                    // 変数置換前の文字列
                    if (i > 0)
                    {
                        var s1 = RemoveInvalidFileNameChars(s.Substring(0, i));
                        if (s1.Length > 0) r.Add(new CreateFileBaseNameResult() { text = s1 });
                    }
                    // 変数置換後の文字列
                    v = EncodeInvalidFileNameChars(dict[v]);
                    if (v.Length > 0) r.Add(new CreateFileBaseNameResult() { text = v, replace = true });
                    // 継続する余り文字列
                    s = s.Substring(n + 1); i = 0;
                }
                else
                {
                    // 有効でない文字列
                    valid = false;
                    i = n + 1;
                }
            }

            // 変数置換残り文字列
            s = RemoveInvalidFileNameChars(s);
            if (s.Length > 0) r.Add(new CreateFileBaseNameResult() { text = s });

            // Only a literal first segment has leading spaces trimmed, and only the first segment
            // carries the validity flag.
            if (r.Count > 0)
            {
                var s0 = r[0];
                // 先頭の文字列が変数置換後の文字列でなければ先頭のスペースを除く
                if (!s0.replace) s0.text = s0.text.TrimStart(' ');
                s0.valid = valid;
            }
            else    // ファイル基本名の出力が無いとき、ファイル名書式欄が無効としても警告表示させる
            {
                // An empty result still gets one empty segment, so callers can always read the
                // validity from the first element.
                r.Add(new CreateFileBaseNameResult() { text = "", valid = valid });
            }
            return r;
        }

        /// <summary>
        /// Drops every character in InvalidFileNameChars, including any leftover % signs from
        /// unmatched or unknown variables.
        /// </summary>
        private string RemoveInvalidFileNameChars(string s)
        {
            if (s == null) return "";
            foreach (var c in InvalidFileNameChars) s = s.Replace(c.ToString(), "");
            return s;
        }

        /// <summary>
        /// Replaces each character in the set with % plus its two-digit hexadecimal code. This is
        /// used on variable values and patient folder names so their content is kept rather than
        /// dropped.
        /// </summary>
        private string EncodeInvalidFileNameChars(string s)
        {
            if (s == null) return "";
            foreach (var c in InvalidFileNameChars) s = s.Replace(c.ToString(), "%" + ((int)c).ToString("X2"));
            return s;
        }

        /// <summary>
        /// Replaces only a single space at the start, and a single space or period at the end, so "
        /// a" becomes "%20 a" and "b." becomes "b%2E".
        /// </summary>
        private string NormalizeFileName(string s, bool firstletter = true, bool lastletter = true)
        {
            if (s == null) return "";

            if (firstletter)							// 先頭
            {
                if (s.StartsWith(" ")) s = "%20" + s.Substring(1);
            }

            if (lastletter)							// 行末
            {
                if (s.EndsWith(" ")) s = s.Substring(0, s.Length - 1) + "%20";
                else if (s.EndsWith(".")) s = s.Substring(0, s.Length - 1) + "%2E";
            }

            return s;
        }

        /// <summary>
        /// The example values are captured when the converter is created: the record's values if
        /// one was loaded, otherwise fixed placeholders. The extension is chosen at each
        /// conversion, with .DCM taking precedence whenever the bound settings request DICOM
        /// output.
        /// </summary>
        private IValueConverter GetExampleFileNameConverter(VPicturesInformation info = null)
        {
            string pid;
            string did;
            DateTime? dt;

            // サンプル表示で使うキーワードの値は、情報を指定されないときはデフォルトの値を使用し、
            // 情報を指定されたときはそれを使用する。
            if (info != null)
            {
                pid = info.PatientCode;
                did = info.DoctorCode;
                dt = info.CaptureDate;
            }
            else
            {
                pid = "患者ID";
                did = "医師ID";
                dt = new DateTime(2000, 12, 31, 23, 59, 59);
            }

            // 画像/動画ファイルの拡張子
            string ext = info?.IsMovie == true ? ".MOV" : ".JPG";

            // 各プロパティをバインドするコンバータ
            return new _converter()
            {
                fn = o =>
                {
                    // Uses the same tokenizer as the export, so the preview shows the same
                    // segments, invalid-character handling and validity.
                    var results = _CreateFileBaseName(o as string, pid, did, dt);

                    // 先頭の文字列の先頭スペースを変換する
                    bool valid = true;
                    if (results.Count > 0)
                    {
                        var t = results[0];
                        // Applies the same leading-space replacement that the export applies to
                        // the joined name, which always begins with this segment.
                        t.text = NormalizeFileName(t.text, firstletter: true, lastletter: false);
                        valid = t.valid;
                    }

                    var tb = new TextBlock()
                    {
                        TextTrimming = TextTrimming.CharacterEllipsis,
                    };
                    foreach (var res in results)
                    {
                        var run = new Run(res.text);
                        if (res.replace) run.Background = Brushes.LightCyan;
                        // An invalid format colours every segment red, not just the faulty part.
                        if (!valid) run.Foreground = Brushes.Red;
                        tb.Inlines.Add(run);
                    }
                    // The serial part is shown as the fixed first number, 00001.
                    tb.Inlines.Add("00001");
                    tb.Inlines.Add(((DataContext as PictureOutputParams)?.OutputDicom ?? false) ? ".DCM" : ext);
                    return tb;
                }
            };
        }

        private void btFileFormatStringVariable_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's text is inserted as-is; a button whose content is not a string
            // does nothing.
            var 変数 = ((sender as Button).Content as string);
            if (変数 == null) return;

            var c = tbFileFormatString;
            var s = c.Text;
            var i = c.SelectionStart;
            var n = c.SelectionLength;

            // Replaces the current selection with the inserted text and puts the caret right after
            // it. Setting Text refreshes the example through its binding.
            c.Text = s.Substring(0, i) + 変数 + s.Substring(i + n);
            c.Select(i + 変数.Length, 0);
            c.Focus();
        }

        private void btOutputPath_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog())
            {
                dlg.Title = TextResources.s006_c02_no0001;
                dlg.IsFolderPicker = true;

                var initialpath = _pop.OutputPath;
                // A missing or nonexistent saved path makes the picker start at a fixed shell
                // location instead.
                dlg.InitialDirectory = (String.IsNullOrEmpty(initialpath) || !Directory.Exists(initialpath)) ? "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}" : initialpath;

                if (dlg.ShowDialog(this) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    _pop.OutputPath = dlg.FileName;
                    // The target is refreshed by hand because the settings object raises no change
                    // notifications; the Apply check is then rerun with null arguments.
                    tbOutputPath.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                    this_SourceUpdated(null, null);
                }
            }
        }

        private void BtDicomSetting_Click(object sender, RoutedEventArgs e)
        {
            // The DICOM settings window edits _pop directly, so changes take effect without
            // reassigning anything.
            DicomSettingWindow.DoSetting(_pop);

            // Dicom環境の設定を変更した時は、例ファイル名表女に反映させるためにバインディングターゲットを更新する
            this_SourceUpdated(null, null);
        }

        private void BtApply_Click(object sender, RoutedEventArgs e)
        {
            // After saving, the snapshot is reloaded from settings so the comparison sees no
            // difference and Apply stays disabled until the next edit.
            SavePictureOutputParams(_pop);
            _pop0 = LoadPictureOutputParams();
            btApply.IsEnabled = false;
        }

        /// <summary>
        /// Ignored until the window has loaded, because bindings raise updates during
        /// initialization before both copies are compared.
        /// </summary>
        private void this_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // ウィンドウ初期化処理中は処理を飛ばす
            if (!IsLoaded) return;

            // オリジナルのターゲットをみてDicom出力チェックボックスのとき Example ファイル名欄のバインディングターゲットを更新して欄を更新させる
            // このターゲット設定では変化通知されない場合に必要
            if ((e?.OriginalSource as FrameworkElement)?.Name == "cbDICOM")
            {
                // The example binding's source is the format text box, not OutputDicom, so
                // toggling the DICOM check box needs this explicit refresh to change the shown
                // extension.
                lbExampleFileBaseName.GetBindingExpression(ContentControl.ContentProperty).UpdateTarget();
            }

            // Apply is enabled exactly when the edited settings differ from the last saved ones.
            btApply.IsEnabled = !ComparePictureOutputParams(_pop, _pop0);
        }

        private void BtExec_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before exporting, so they persist even if the export then fails.
            // _DoOutput closes the window.
            SavePictureOutputParams(_pop);
            _DoOutput();
        }

        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            // In settings-only mode this is the way to keep changes; Cancel closes without saving
            // anything beyond what Apply already stored.
            SavePictureOutputParams(_pop);
            Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A one-way converter that forwards Convert to the fn delegate. It returns null when no
        /// delegate is set, and ConvertBack always throws.
        /// </summary>
        private class _converter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return fn?.Invoke(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            internal Func<object, object> fn = null;
        }
    }
}
