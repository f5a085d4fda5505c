/*
 * Imports patient records from CSV files into the patient tables, either from one chosen file or
 * from every .csv file in a configured folder, while a modal window shows progress. The Start
 * handler runs the import on a worker thread, and each stage reports through DoNotifyCB, which
 * posts a snapshot of the counters to the UI thread for importCB to display. Each row is parsed
 * and validated by MakeDBData, optionally checked for an existing patient by CheckDuplication,
 * then written by RegisterDB; each of these routes either to the standard patient columns or to an
 * external-service format. Cancellation is a shared counter set by the UI and polled by the worker
 * between rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;

using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;
using Ude;

using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using DORDARIO.DzIMAGE.DzImageViewer.Models;


namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// PatientInfoBulkRegistWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PatientInfoBulkRegistWindow : Window
	{
		#region publicメソッド
		//フォルダ指定一括登録の場合は config を指定
		//戻り値: 登録された患者数
		public static int DoRegist(AppSettings.PatientInfoFolderRegistConfigClass config = null)
		{
			// Shows the window modally and returns, once it closes, the number of patients
			// registered across every Start run; passing config switches to folder mode with the
			// folder fixed and Start enabled at once.
			PatientInfoBulkRegistWindow wind = new PatientInfoBulkRegistWindow();
			if(config != null)
			{
				wind._folderimport = true;
				wind.textBlockFolder.Text = config.Folder;
				wind.buttonFolder.IsEnabled = false;
				wind.buttonStart.IsEnabled = true;
				// Prefixed to every parsed row, so a row "A,B" becomes {"", Format, "A", "B"}; the
				// empty first field makes MakeDBData treat the second field as an external-service
				// name.
				if(!string.IsNullOrEmpty(config.Format)) wind._csvprefix = new string[]{"", config.Format};
				wind._preproc = config.PreProc;
				wind._postproc = config.PostProc;
			}
			wind.ShowDialog();
			return wind.NumImport;
		}
		#endregion

		#region 内部クラス
		/// <summary>
		/// Counters for one import run; doimport_folder carries the import, skip and fail counts
		/// from file to file, while total and progress restart for each file.
		/// </summary>
		private class ImportResult
		{
			public ImportResult Clone()
			{
				// Gives the UI thread its own snapshot, so the worker can keep changing its
				// instance while posted callbacks are still queued.
				return (ImportResult)MemberwiseClone();
			}
			public int num_total = 0;
			public int num_progress = 0;
			public int num_import = 0;
			public int num_skip = 0;
			public int num_fail = 0;
		}

		private class CBInfo
		{
			public CBStatus status { get; set; }
			public ImportResult result { get; set; }
			/// <summary>
			/// Status carried by each posted callback; importCB uses it to choose the status text
			/// and to decide whether the Cancel button stays enabled.
			/// </summary>
			public enum CBStatus
			{
				START,
				PROGRESS,
				DONE,
				ERROR,
				CANCELED, //ユーザのキャンセルにより中止（通常完了以外は途中までは反映されている）
				CSVCODEDETECTERROR, //未知のCSVファイルエンコード
				CONTINUE, //フォルダ指定インポート時、1つのCSVファイルのインポート完了（引き続き次のファイルをインポート）
				SKIPPED, //ユーザのキャンセルにより何もインポートせずに中止
			}
		}
		#endregion

		#region 公開変数
		/// <summary>
		/// Adds up num_import from every finished run in this window; DoRegist returns it.
		/// </summary>
		public int NumImport { get { return num_import; } }
		private int num_import = 0;
		#endregion

		#region 非公開変数
		/// <summary>
		/// Captured when the window is constructed, so Post in DoNotifyCB runs importCB on the
		/// thread that created the window, normally the UI thread.
		/// </summary>
		SynchronizationContext context = SynchronizationContext.Current;
		long canceled = 0; // 0以外ならキャンセル要求あり（Interlockedで値を有効化する
		/// <summary>
		/// Written by DoNotifyCB on the worker thread and read by doimport_folder on that same
		/// thread after each file, to pass the outcome to the post-process and to pick files for
		/// deletion.
		/// </summary>
		CBInfo.CBStatus _lastcbstatus;
		#endregion

		#region コンストラクタ
		public PatientInfoBulkRegistWindow()
		{
			InitializeComponent();
		}
		#endregion

		#region イベント
		private void buttonFolder_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = TextResources.s008_c02_no0001; //"患者データファイル選択";
			dlg.Filter = TextResources.s008_c02_no0002; //@"CSV/TXTファイル (*.csv;*.txt)|*.csv;*.txt";
			dlg.Multiselect = false;

			// In single-file mode the text block holds a file path; in folder mode DoRegist has
			// already put the folder path there.
			if (dlg.ShowDialog() == true)
			{
				textBlockFolder.Text = dlg.FileName;
				buttonStart.IsEnabled = true;
			}
		}

		private async void buttonStart_Click(object sender, RoutedEventArgs e)
		{
			buttonStart.Visibility = Visibility.Hidden;
			buttonCancel.Visibility = Visibility.Visible;
			buttonCancel.Tag = null;
			buttonFolder.IsEnabled = checkBoxAutoPatientID.IsEnabled = buttonClose.IsEnabled = false;
			//
			string dir = textBlockFolder.Text;
			// This checkbox value is handed to the import as skipsamecode, so rows whose patient
			// already exists are skipped instead of overwritten.
			bool autopatientid = checkBoxAutoPatientID.IsChecked == true;

			// The import runs on the thread pool; after the await the code is back on the UI
			// thread, where it is safe to touch the controls.
			ImportResult result = await Task.Run(()=> _folderimport ? doimport_folder(dir, autopatientid) : doimport(dir, autopatientid));
			// The final counts are shown here as well, because DispCBInfoResult ignores progress
			// callbacks once Close is enabled.
			num_import += result.num_import;
			DispResult(result);
			//
			buttonClose.IsEnabled = true;
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			buttonCancel.IsEnabled = false;
			// Only raises the flag; the worker notices it at its next check, before a file or
			// between rows, so rows already written stay written.
			Interlocked.Increment(ref canceled);
		}

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		#endregion

		#region インポート処理
		/// <summary>
		/// Detects the file's encoding, counts the rows in a first pass so the progress bar has a
		/// maximum, then imports row by row in a second pass. initialresult supplies earlier
		/// import/skip/fail counts so folder imports keep running totals. Every exit path posts
		/// exactly one final status and returns the counters reached so far.
		/// </summary>
		private ImportResult doimport(string csv, bool skipsamecode, ImportResult initialresult = null)
		{
			ImportResult result = new ImportResult();
			if(initialresult != null)
			{
				result.num_import = initialresult.num_import;
				result.num_skip = initialresult.num_skip;
				result.num_fail = initialresult.num_fail;
			}
			//
			if(Interlocked.Read(ref canceled) > 0)
			{
				// A cancel before this file starts reports SKIPPED and leaves every counter
				// unchanged.
				DoNotifyCB(CBInfo.CBStatus.SKIPPED, result);
				return result;
			}
			DoNotifyCB(CBInfo.CBStatus.START, result);
			//
			try
			{
				//コードページ判定
				string charset = null;
				// Ude is given the whole stream first; only when it gives no answer is the Windows
				// detector asked, and its result is accepted only if it is code page 932,
				// Shift-JIS.
				using (var fs = new System.IO.FileStream(csv, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					var detector = new CharsetDetector();
					detector.Feed(fs);
					detector.DataEnd();
					charset = detector.Charset;
					//Udeによる判定に失敗し、IMultiLanguageでshift-jisと判定できた場合は、判定をshift-jisにしてしまう。
					if(charset == null && IMultiLanguage2_DetectInputCodepage(fs) == 932) charset = "shift-jis";
				}
				// No encoding could be determined, so nothing is read and the counters stay as
				// they were.
				if(charset == null)
				{
					DoNotifyCB(CBInfo.CBStatus.CSVCODEDETECTERROR, result);
					return result;
				}
				//
				using (var parser = GetTextFieldParser(csv, charset))
				{
					// First pass only counts records, so num_total equals the number of rows the
					// second pass will handle.
					while (!parser.EndOfData)
					{
						if(Interlocked.Read(ref canceled) > 0)
						{
							DoNotifyCB(CBInfo.CBStatus.CANCELED, result);
							return result;
						}
						parser.ReadFields();
						result.num_total += 1;
					}
				}
				// A new parser restarts at the top of the file; each row ends up counted once as
				// import, skip or fail.
				using (var parser = GetTextFieldParser(csv, charset))
				{
					while (!parser.EndOfData)
					{
						if(Interlocked.Read(ref canceled) > 0)
						{
							DoNotifyCB(CBInfo.CBStatus.CANCELED, result);
							return result;
						}
						// Progress is posted before the row is read, so the bar shows the row
						// being worked on, starting at 1.
						result.num_progress += 1;
						DoNotifyCB(CBInfo.CBStatus.PROGRESS, result);
						try
						{
							string[] fields = parser.ReadFields();
							if(fields != null && _csvprefix != null) fields = _csvprefix.Concat(fields).ToArray();
							Dictionary<string, object> dbdata = MakeDBData(fields);
							if (dbdata == null)
							{
								result.num_fail += 1;
								continue;
							}
							// CheckDuplication returns true for a new patient, false for an
							// existing one (counted as a skip) and null when the lookup failed
							// (counted as a failure).
							if(skipsamecode)
							{
								bool? isnew = CheckDuplication(dbdata);
								if(isnew == null)
								{
									result.num_fail += 1;
									continue;
								}
								if(isnew == false)
								{
									result.num_skip += 1;
									continue;
								}
							}
							// A write that returns false or throws marks only this row as failed;
							// the loop moves on to the next row.
							if (!RegisterDB(dbdata))
							{
								result.num_fail += 1;
								continue;
							}
							result.num_import += 1;
						}
						catch (Exception)
						{
							result.num_fail += 1;
							continue;
						}
					}
				}
				DoNotifyCB(CBInfo.CBStatus.DONE, result);
				return result;
			}
			catch (Exception)
			{
				// Covers failures outside the per-row handler, such as opening the file or an
				// unknown charset name; rows already written stay in the database.
				DoNotifyCB(CBInfo.CBStatus.ERROR, result);
				return result;
			}
		}

		Microsoft.VisualBasic.FileIO.TextFieldParser GetTextFieldParser(string csv, string charset)
		{
			// Comma-separated, quote-aware parsing that keeps leading and trailing spaces; the
			// caller owns and disposes the parser.
			var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(csv, Encoding.GetEncoding(charset));
			parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
			parser.Delimiters = new string[] { "," };
			parser.HasFieldsEnclosedInQuotes = true;
			parser.TrimWhiteSpace = false;
			return parser;
		}

		/// <summary>
		/// Column order of a standard row; _MakeDBData matches fields by position, so a row must
		/// have exactly these eight values.
		/// </summary>
		string[] dbfields = { "col_code", "col_family_name", "col_first_name", "col_family_name_kana", "col_first_name_kana", "col_gender_flag", "col_birth_date", "col_remark" };
		Dictionary<string, object> _MakeDBData(string[] fields)
		{
			//ヘッダーなし
			//患者ID、姓、名、姓かな、名かな、性別、生年月日、コメント
			//項目数違い
			if (fields.Length != dbfields.Length) return null;
			//
			Dictionary<string, object> dbdata = new Dictionary<string, object>();
			// Any invalid value rejects the whole row by returning null; an empty optional value
			// is still added, with a null value.
			for (int i = 0; i < dbfields.Length; i++)
			{
				string fld = dbfields[i];
				string val = fields[i];
				object oval = null;
				switch (fld)
				{
					case "col_code":
						if (string.IsNullOrEmpty(val)) return null;
						if (val.Length > 20) return null;
						// Allows only printable ASCII from space to tilde, so an ID with
						// full-width characters is rejected.
						if (!Regex.IsMatch(val, @"^[ -~]+$")) return null;
						oval = val;
						break;
					case "col_family_name":
					case "col_first_name":
					case "col_family_name_kana":
					case "col_first_name_kana":
						if (string.IsNullOrEmpty(val)) break;
						if (val.Length > 20) return null;
						oval = val;
						break;
					case "col_gender_flag":
						if (string.IsNullOrEmpty(val)) break;
						// Matching ignores case, so "M" and "Female" are accepted; the flag is 0
						// for male and 1 for female.
						switch (val.ToLower())
						{
							case "男性": case "男": case "male": case "m":
								oval = 0;
								break;
							case "女性": case "女": case "female": case "f":
								oval = 1;
								break;
							default:
								return null;
						}
						break;
					case "col_birth_date":
						if (string.IsNullOrEmpty(val)) break;
						DateTime dt;
						// Accepts only eight digits such as "19310730"; "1931/07/30" fails here.
						if (!DateTime.TryParseExact(val, "yyyyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt)) return null;
						oval = dt;
						break;
					case "col_remark":
						if (string.IsNullOrEmpty(val)) break;
						if (val.Length > 1000) return null;
						oval = val;
						break;
				}
				dbdata.Add(fld, oval);
			}
			return dbdata;
		}

		bool? _CheckDuplication(string code)
		{
			// Reads only visible, undeleted rows with this code; a null table means the read
			// failed.
			var sdbr = new SimpleDBReader();
			sdbr.tablename = "tbl_patients_information";
			sdbr.where.format = "col_code = @code AND col_is_visible != 0 AND col_delete_flag = 0"; //通常の列を見ようとすると患者情報ビューに変更される
			sdbr.where.args.Add("@code", code);
			var dt = sdbr.DoRead();
			// True means no such patient exists yet.
			return dt == null ? (bool?)null : (dt.Rows.Count == 0);
		}

		bool _RegisterDB(Dictionary<string, object> dbdata)
		{
			var sdb = new SimpleDBWriter();
			//新規登録（既存の場合は失敗）
			{
				var sdbc = sdb.NewCommand();
				sdbc.kind = SimpleDBWriter.CommandKind.INSERT;
				// Inserts a bare row only when no undeleted row has this code; otherwise it
				// inserts nothing and the update below does the work.
				sdbc.tablename = "INSERT INTO tbl_patients_information (col_code) SELECT @code WHERE NOT EXISTS (SELECT * FROM tbl_patients_information WHERE col_code = @code AND col_delete_flag = 0)";
				sdbc.fields.Add("@code", dbdata["col_code"]);
				sdb.CommandList.Add(sdbc);
			}
			//情報更新
			var sdbc2 = sdb.NewCommand();
			sdbc2.kind = SimpleDBWriter.CommandKind.UPDATE;
			sdbc2.tablename = "tbl_patients_information";
			// Every other column is written, including nulls for empty CSV values, so an existing
			// patient's data is replaced by the row.
			foreach (var kv in dbdata.Where(o => o.Key != "col_code"))
			{
				sdbc2.fields.Add(kv.Key, kv.Value);
			}
			// Setting the row visible means a matching row that was hidden becomes visible again.
			sdbc2.fields.Add("col_is_visible", 1);
			sdbc2.where.format = "col_code = @code AND col_delete_flag = 0"; //tbl_patients_informationを見る（ビューに切り替えられない）
			sdbc2.where.args.Add("@code", dbdata["col_code"]);
			sdb.CommandList.Add(sdbc2);
			//
			return sdb.DoWrite();
		}

		void DoNotifyCB(CBInfo.CBStatus status, ImportResult result)
		{
			// Records the status before posting, so the worker can read its last outcome without
			// waiting for the UI.
			_lastcbstatus = status;
			context.Post(importCB, new CBInfo { status = status, result = result.Clone() });
		}

		void importCB(object o)
		{
			var info = (CBInfo)o;
			switch (info.status)
			{
				// A new file starts: clears the counts, resets the bar and re-enables Cancel
				// unless a cancel is already pending.
				case CBInfo.CBStatus.START:
					textBlockStatus.Text = TextResources.s008_c03_no0004; //"処理中…";
					DispCBInfoResult(null);
					ProgressBarImport.Value = 0;
					ProgressBarImport.Maximum = 1;
					if (Interlocked.Read(ref canceled) == 0) buttonCancel.IsEnabled = true;
					return;
				case CBInfo.CBStatus.PROGRESS:
					textBlockStatus.Text = string.Format(TextResources.s008_c03_no0005, info.result.num_total, info.result.num_progress); //"{0}行中{1}行を処理しています…"
					// num_total is known only after the counting pass, so the maximum is set on
					// the first progress callback.
					if (info.result.num_progress == 1) ProgressBarImport.Maximum = info.result.num_total;
					ProgressBarImport.Value = info.result.num_progress;
					DispCBInfoResult(info.result);
					return;
				case CBInfo.CBStatus.DONE:
					textBlockStatus.Text = TextResources.s008_c03_no0006; //"すべての処理が完了しました。";
					break;
				case CBInfo.CBStatus.ERROR:
					textBlockStatus.Text = TextResources.s008_c03_no0007; //"エラーが発生しました。エラーが発生した時点の処理までが実行されています。";
					break;
				case CBInfo.CBStatus.CANCELED:
					textBlockStatus.Text = TextResources.s008_c03_no0008; //"ユーザの手動操作によりキャンセルされました。この時点までの処理が実行されています。";
					break;
				case CBInfo.CBStatus.CSVCODEDETECTERROR:
					textBlockStatus.Text = TextResources.s008_c03_no0016; //"CSVファイルのエンコードを判定できないため処理を中止しました。";
					break;
				case CBInfo.CBStatus.CONTINUE:
					// Marks that another file follows, so the next file-ending status leaves
					// Cancel enabled instead of disabling it.
					buttonCancel.Tag = new object();
					return;
			}
			// SKIPPED is not matched above and so falls through to here as well.
			if (buttonCancel.Tag == null) buttonCancel.IsEnabled = false;
			else buttonCancel.Tag = null;
		}

		void DispCBInfoResult(ImportResult result)
		{
			// Once the import has finished and Close is enabled, late progress callbacks must not
			// overwrite the final counts.
			if (buttonClose.IsEnabled) return;
			if (result != null) DispResult(result);
			else textBlockNumSuccess.Text = textBlockNumSkip.Text = textBlockNumFail.Text = string.Empty;
		}

		void DispResult(ImportResult result)
		{
			textBlockNumSuccess.Text = string.Format(TextResources.s008_c03_no0012, result.num_import); //"{0}件"
			textBlockNumSkip.Text    = string.Format(TextResources.s008_c03_no0012, result.num_skip);
			textBlockNumFail.Text    = string.Format(TextResources.s008_c03_no0012, result.num_fail);
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops the window from closing while Close is disabled, as it is during an import.
			e.Cancel = !buttonClose.IsEnabled;
		}
		#endregion

		#region CSVファイル文字コード判定
		/// <summary>
		/// Layout matches the native structure that receives one detection result.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct DetectEncodingInfo
		{
			public uint nLangID;
			public uint nCodePage;
			public Int32 nDocPercent;
			public Int32 nConfidence;
		}
		[ComImport]
		[Guid("DCCFC164-2B38-11D2-B7EC-00C04F8F5D9A")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		interface IMultiLanguage2
		{
			/// <summary>
			/// The methods are declared in the interface's native order so DetectInputCodepage
			/// lands in the right vtable slot; only that method is called here.
			/// </summary>
			void GetNumberOfCodePageInfo();
			void GetCodePageInfo();
			void GetFamilyCodePage();
			void EnumCodePages();
			void GetCharsetInfo();
			void IsConvertible();
			void ConvertString();
			void ConvertStringToUnicode();
			void ConvertStringFromUnicode();
			void ConvertStringReset();
			void GetRfc1766FromLcid();
			void GetLcidFromRfc1766();
			void EnumRfc1766();
			void GetRfc1766Info();
			void CreateConvertCharset();
			void ConvertStringInIStream();
			void ConvertStringToUnicodeEx();
			void ConvertStringFromUnicodeEx();
			void DetectCodepageInIStream();
			void DetectInputCodepage([In] uint dwFlag, [In] uint dwPrefWinCodePage, [In] IntPtr pSrcStr, [In, Out] ref int pcSrcSize, out DetectEncodingInfo lpEncoding, [In, Out] ref int pnScores);
			void ValidateCodePage();
			void GetCodePageDescription();
			void IsCodePageInstallable();
			void SetMimeDBSource();
			void GetNumberOfScripts();
			void EnumScripts();
			void ValidateCodePageEx();
		}
		int IMultiLanguage2_DetectInputCodepage(System.IO.FileStream fs)
		{
			var ml = (IMultiLanguage2)new MultiLanguage();
			byte[] bin = new byte[fs.Length];
			int srcsize = bin.Length;
			// The stream must be rewound because Ude has already read it to the end.
			fs.Position = 0;
			fs.Read(bin, 0, srcsize);
			DetectEncodingInfo dei = new DetectEncodingInfo();
			// The score holds the number of result structures the buffer can take, here one; only
			// the first result's code page is returned.
			System.Int32 score = 1;
			GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(bin, System.Runtime.InteropServices.GCHandleType.Pinned);
			IntPtr addr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(bin, 0);
			try
			{
				ml.DetectInputCodepage(0/*MLDETECTCP_NONE*/, 0, addr, ref srcsize, out dei, ref score);
			}
			finally
			{
				if (handle.IsAllocated) handle.Free();
			}
			return (int)dei.nCodePage;
		}
		#endregion

		#region サービス共通
		List<string> _enabledservices = null;
		List<string> enabledservices
		{
			get
			{
				// The list is built once per window and then reused; "yuyama" is always treated as
				// enabled.
				if(_enabledservices == null)
				{
					_enabledservices = ExternalServicesSettings.EnabledServices;
					_enabledservices.Add("yuyama"); //ハードコード
				}
				return _enabledservices;
			}
		}

		Dictionary<string, object> MakeDBData(string[] fields)
		{
			//1列目が空の場合は、2列目が外部サービス名
			if(fields == null || fields.Length == 0) return null;
			// A non-empty first column means a standard eight-column row; otherwise the second
			// column names an external service, which must be enabled and known.
			if(fields[0].Length > 0) return _MakeDBData(fields);
			if(fields.Length < 2) return null;
			var svcname = fields[1];
			if(enabledservices.Contains(svcname) == false) return null;
			switch(svcname)
			{
				case "Omnidoc": return MakeDBData_Omnidoc(fields);
				case "yuyama": return MakeDBData_yuyama(fields);
			}
			return null;
		}

		bool? CheckDuplication(Dictionary<string, object> dbdata)
		{
			var code = dbdata["col_code"] as string;
			// Omnidoc rows carry an empty col_code and go to the Omnidoc check; yuyama rows are
			// already converted into standard rows with a code. An unknown service yields null,
			// counted as a failure.
			if(code.Length > 0) return _CheckDuplication(code);
			switch(dbdata["externalservicename"] as string)
			{
				case "Omnidoc": return CheckDuplication_Omnidoc(dbdata["patient_code"] as string);
			}
			return null;
		}

		bool RegisterDB(Dictionary<string, object> dbdata)
		{
			if((dbdata["col_code"] as string).Length > 0) return _RegisterDB(dbdata);
			switch(dbdata["externalservicename"] as string)
			{
				case "Omnidoc": return RegisterDB_Omnidoc(dbdata);
			}
			return false;
		}
		#endregion

		#region Omnidoc用
		List<string> _omnidoc_regime = null;
		List<string> omnidoc_regime
		{
			get
			{
				// The regime master list is loaded once from the non-deleted rows and reused for
				// every row.
				if(_omnidoc_regime == null)
				{
					var ldb = new LinqDBAccess();
					ldb.cbfunc = ctx => ctx.GetTable<OmnidocRegimeMasters>().Where(t=>t.DeletFlag == false).Select(t=>t.Regime).ToList();
					_omnidoc_regime = ldb.DoAccess() as List<string>;
				}
				return _omnidoc_regime;
			}
		}

		string[] dbfields_omnidoc = new string[]{"col_code", "externalservicename", "patient_code", "nir", "regime"};
		/// <summary>
		/// Expects five columns: empty code, service name, patient ID, NIR and regime. The first
		/// two are kept unchanged in the result.
		/// </summary>
		Dictionary<string, object> MakeDBData_Omnidoc(string[] fields)
		{
			//cols(5): コード(空), サービス名("Omnidoc"), 患者ID, NIR, regime
			if(fields.Length != dbfields_omnidoc.Length) return null;
			//
			Dictionary<string, object> dbdata = new Dictionary<string, object>();
			for (int i = 0; i < dbfields_omnidoc.Length; i++)
			{
				string fld = dbfields_omnidoc[i];
				string val = fields[i];
				switch (fld)
				{
					case "patient_code":
						if(val.Length == 0) return null;
						if(val.Length > 20) return null;
						if(!Regex.IsMatch(val, @"^[ -~]+$")) return null;
						break;
					case "nir":
						// An empty NIR becomes null; otherwise it must be 15 characters: six
						// digits, a digit or a/A/b/B, then eight digits.
						if(val.Length == 0) val = null;
						else if(val.Length != 15) return null;
						else if(!Regex.IsMatch(val, @"^[0-9]{6}[0-9abAB][0-9]{8}$")) return null;
						break;
					case "regime":
						// Relies on nir being added earlier in the loop: regime must be empty when
						// there is no NIR and must be in the master list when there is one.
						if(dbdata["nir"] == null)
						{
							if(val.Length > 0) return null;
							val = null;
						}
						else
						{
							if(!omnidoc_regime.Contains(val)) return null;
						}
						break;
				}
				dbdata.Add(fld, val);
			}
			return dbdata;
		}

		bool? CheckDuplication_Omnidoc(string code)
		{
			var ldb = new LinqDBAccess();
			ldb.cbfunc = ctx => ctx.GetTable<PatientsInformation>().SingleOrDefault(t => t.Code == code && t.IsVisible && !t.DeletFlag);
			var patient = ldb.DoAccess() as PatientsInformation;
			// A patient that is not found is reported as existing, so doimport counts the row as a
			// skip.
			if(patient == null) return false;
			ldb = new LinqDBAccess();
			ldb.cbfunc = ctx => ctx.GetTable<OmnidocPatientsInformation>().SingleOrDefault(t => t.PatientId == patient.Id && !t.DeletFlag);
			var op = ldb.DoAccess() as OmnidocPatientsInformation;
			// The row is treated as new when the patient has no Omnidoc record or that record has
			// no NIR yet.
			return op == null || op.Nir == null;
		}

		bool RegisterDB_Omnidoc(Dictionary<string, object> dbdata)
		{
			var sdb = new SimpleDBWriter();
			//新規登録（patient_codeで紐づく対象患者を見つけ、既にOmnidoc情報が登録済みでなければ新規登録する、既存の場合は失敗）
			{
				var sdbc = sdb.NewCommand();
				sdbc.kind = SimpleDBWriter.CommandKind.INSERT;
				// Adds a link row only for a visible, undeleted patient with this code that does
				// not yet have an undeleted Omnidoc row.
				sdbc.tablename = "INSERT INTO tbl_omnidoc_patients_information (col_patient_id) SELECT id FROM tbl_patients_information WHERE col_code = @code AND col_is_visible != 0 AND col_delete_flag = 0 AND id NOT IN (SELECT col_patient_id FROM tbl_omnidoc_patients_information WHERE col_delete_flag = 0)";
				sdbc.fields.Add("@code", dbdata["patient_code"]);
				sdb.CommandList.Add(sdbc);
			}
			//情報更新
			var sdbc2 = sdb.NewCommand();
			sdbc2.kind = SimpleDBWriter.CommandKind.UPDATE;
			sdbc2.tablename = "tbl_omnidoc_patients_information";
			sdbc2.fields.Add("col_nir", dbdata["nir"]);
			sdbc2.fields.Add("col_regime", dbdata["regime"]);
			// The update targets the Omnidoc rows of patients with this code, so it also updates a
			// record that already existed.
			sdbc2.where.format = "col_patient_id IN (SELECT id FROM tbl_patients_information WHERE col_code = @code AND col_is_visible != 0 AND col_delete_flag = 0)";
			sdbc2.where.args.Add("@code", dbdata["patient_code"]);
			sdb.CommandList.Add(sdbc2);
			//
			return sdb.DoWrite();
		}
		#endregion

		#region ユヤマ用
		Dictionary<string, object> MakeDBData_yuyama(string[] fields)
		{
			// The loop runs at most once; break rejects the row and falls through to the null
			// return.
			while (true)
			{
				//先頭の２列（コード、サービス名）を捨てる
				var flds = fields.Skip(2).ToArray();
				List<string> list = new List<string>();
				//11列を期待している
				if (flds.Length != 11 || flds[0].Length == 0) break;
				//患者ID
				list.Add(flds[0]);
				//氏名（姓 名）
				var names = flds[2].Split(' ');
				// The name must be exactly two parts split on a single space, for example "Yamada
				// Taro"; a missing or doubled space rejects the row.
				if (names.Length == 2) list.AddRange(names);
				else break;
				//カナ（姓 名）
				var xnames = flds[1].Split(' ');
				if (xnames.Length == 2) list.AddRange(xnames);
				else break;
				//性別 ユヤマ→共通：1→m、2→f
				list.Add(flds[4].Trim().Replace("1", "m").Replace("2", "f"));
				//生年月日 ユヤマ→共通：1931/07/30 → 19310730
				list.Add(flds[3].Replace("/", ""));
				//コメント
				list.Add("");
				// Builds a standard eight-column row: ID, family and first name, family and first
				// kana, gender ("1" becomes "m", "2" becomes "f"), date with slashes removed
				// ("1931/07/30" becomes "19310730") and an empty remark. A non-empty ID sends it
				// through _MakeDBData.
				return MakeDBData(list.ToArray());
			}
			return null;
		}
		#endregion

		#region フォルダ指定一括登録
		ImportResult doimport_folder(string folder, bool skipsamecode)
		{
			var result = new ImportResult();
			string[] csvs;
			// The length check keeps only names ending exactly in ".csv", since the wildcard can
			// also match longer extensions; files are taken oldest first.
			try { csvs = new System.IO.DirectoryInfo(folder).EnumerateFiles("*.csv").Where(o=>o.Extension.Length == 4).OrderBy(o=>o.LastWriteTime).Select(o=>o.FullName).ToArray(); }
			catch
			{
				DoNotifyCB(CBInfo.CBStatus.ERROR, result);
				return result;
			}
			int cnt = csvs.Length;
			var done = new List<string>();
			foreach(var csv in csvs)
			{
				if(_preproc != null)
				{
					var ps = new System.Diagnostics.ProcessStartInfo
					{
						FileName = _preproc,
						Arguments = "\"" + csv + "\"",
						CreateNoWindow = true,
						UseShellExecute = false,
					};
					// The pre-process gets the quoted file path, and the import waits until it
					// exits.
					System.Diagnostics.Process.Start(ps).WaitForExit();
				}
				// With three files, CONTINUE is posted before the first and second only, so Cancel
				// is disabled only when the last file ends.
				if(--cnt > 0) DoNotifyCB(CBInfo.CBStatus.CONTINUE, result);
				// After a cancel, each remaining file returns SKIPPED at once, but its pre- and
				// post-processes still run.
				var ir = doimport(csv, skipsamecode, result);
				if(_postproc != null)
				{
					// Receives the path, last status, total and progress rows, then this file's
					// own import, fail and skip counts, for example 8 total imports minus 5 from
					// earlier files gives 3.
					var ps = new System.Diagnostics.ProcessStartInfo
					{
						FileName = _postproc,
						Arguments = string.Join(" ", new object[]{"\"" + csv + "\"", _lastcbstatus, ir.num_total, ir.num_progress, ir.num_import-result.num_import, ir.num_fail-result.num_fail, ir.num_skip-result.num_skip}),
						CreateNoWindow = true,
						UseShellExecute = false,
					};
					System.Diagnostics.Process.Start(ps).WaitForExit();
				}
				result.num_import = ir.num_import;
				result.num_skip = ir.num_skip;
				result.num_fail = ir.num_fail;
				// Only files that reached DONE are deleted; skipped, cancelled or failed files
				// stay in the folder.
				if(_lastcbstatus == CBInfo.CBStatus.DONE) done.Add(csv);
			}
			foreach(var csv in done) //最後まで取り込めたファイルだけ削除する
			{
				try { System.IO.File.Delete(csv); } catch {}
			}
			// After every per-file status, one closing DONE or CANCELED reflects whether a cancel
			// was requested.
			DoNotifyCB(Interlocked.Read(ref canceled) == 0 ? CBInfo.CBStatus.DONE : CBInfo.CBStatus.CANCELED, result);
			return result;
		}

		/// <summary>
		/// Folder-mode settings filled in by DoRegist before the dialog opens; they stay at these
		/// defaults in single-file mode.
		/// </summary>
		internal bool _folderimport = false;
		internal string[] _csvprefix = null;
		internal string _preproc = null;
		internal string _postproc = null;
		#endregion
	}
}
