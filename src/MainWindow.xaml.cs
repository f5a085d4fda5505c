/*
 * Adds the main window's behaviour in these areas: the trash setting, language switching, IPC and
 * command-line tab opening, the external-service menu and photo printing, the patient-info folder
 * notice, the list areas, the data-area tabs, image rotation, the multi-image window and automatic
 * camera import. It also adds a thumbnail converter. Patient and date list double-clicks, the
 * search button, IPC messages and command-line arguments all end in OpenDataAreaTab. That method
 * reuses a tab with the same kind and identifier, or builds a new DataAreaInfo from the database
 * through MakeDataAreaInfo. ReloadWindow rebuilds the lists and tabs that its flags select. Shared
 * state includes dataareainfos, ipctabinfolist, usetrash, markfilter_on, pictureswindow and the
 * camera timer fields.
 */
using ImageUtils = DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using ExternalServices = DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using I18n = DORDARIO.DzIMAGE.DzImageViewer.I18n;
using Models = DORDARIO.DzIMAGE.DzImageViewer.Models;
using SimpleDBAccess = DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WIA;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public partial class MainWindow : Window
    {
        #region もろもろ

        /// <summary>
        /// Asks the user to confirm, then applies the change inside a WaitWindow. Returns false if
        /// the user declines or the database update reports failure, and true otherwise. Turning
        /// the trash off asks a second time if trashed pictures exist, because those pictures are
        /// then marked deleted.
        /// </summary>
        bool SetUseTrash(bool enable)
        {
            if (enable)
            {
                if (MessageBox.Show("ゴミ箱を 使用する に設定します。\n削除した画像はゴミ箱に移動するようになります。\nよろしいですか？", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return false;
            }
            else
            {
                if (MessageBox.Show("ゴミ箱を 使用しない に設定します。\n削除した画像は完全に削除されるようになります。\nよろしいですか？", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return false;

                // The pattern match needs DoAccess to return an int, so a null or non-int result
                // skips the extra confirmation and goes straight on.
                if (new Models.LinqDBAccess { cbfunc = c => c.GetTable<Models.VPicturesInformation_Trash>().Where(t => !t.DeletFlag).Count() }.DoAccess() is int trashcount && trashcount > 0)
                {
                    if (MessageBox.Show("ゴミ箱の中に画像があります。\n続行するとゴミ箱の中の画像は削除されます。\n続行しますか？", Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
                        return false;
                }
            }

            // Captured before the wait callback runs, so that ShowTrash and InitializeTrash are
            // sent to this window's context instead of running wherever the callback runs.
            var ctx = SynchronizationContext.Current;
            var d = new WaitWindow.WaitParams
            {
                title = Title,
                func = o =>
                {
                    if (!enable)
                    {
                        var dbw = new SimpleDBAccess.SimpleDBWriter();
                        var cmd = dbw.NewCommand();
                        cmd.kind = SimpleDBAccess.SimpleDBWriter.CommandKind.UPDATE;
                        cmd.tablename = "tbl_pictures_information";
                        cmd.fields.Add("col_delete_flag", 1);
                        // One UPDATE marks every trashed row that is not yet deleted as deleted;
                        // this is how switching the trash off empties it.
                        cmd.where.format = "col_is_trash != 0 AND col_delete_flag = 0";
                        dbw.CommandList.Add(cmd);
                        // Returning here leaves usetrash and the saved UseTrash setting unchanged,
                        // so the failure message is shown and nothing is switched off.
                        if (!dbw.DoWrite())
                            return false;
                    }

                    this.usetrash = enable;

                    var c = UserSettings.Default;
                    c.UseTrash = enable;
                    if (enable)
                        c.TrashSortSelection = enum_trashtype.TrashDate.ToString();
                    c.Save();

                    // Send is synchronous, so the tabs and navigation button are updated before
                    // the callback returns. ShowTrash(false) removes open trash tabs first.
                    // InitializeTrash then reads back the UseTrash value saved just above and sets
                    // the button's visibility from it.
                    ctx.Send(state =>
                    {
                        if (!enable)
                            ShowTrash(false);
                        InitializeTrash();
                    }, null);

                    return true;
                }
            };
            // Only an explicit false counts as failure; any non-bool result is treated as success.
            if (WaitWindow.DoWait(d) is bool ret && !ret)
            {
                MessageBox.Show("DB更新に失敗しました。", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only the two listed culture names; any other value is ignored and nothing is
        /// reloaded.
        /// </summary>
        void SetLanguage(string name)
        {
            switch (name)
            {
                case "ja-JP":
                case "en-US":
                    I18n.ResourceService.Current.ChangeLanguage(name, true);
                    // Setting each picker's date to a different value and then back makes it
                    // redraw its text in the new culture. A null date goes to the current time and
                    // back to null; a set date goes to null and back to itself.
                    foreach (var o in new[] { datePickerCaptureDateFrom, datePickerCaptureDateTo })
                    {
                        var d = o.SelectedDate;
                        o.SelectedDate = o.SelectedDate == null ? (DateTime?)DateTime.Now : null;
                        o.SelectedDate = d;
                    }
                    // Tabs are rebuilt with the category cache reset, so tab titles and contents
                    // pick up the new language's resource texts.
                    ReloadWindow(ReloadWindowFlag.ResetCategoryDetermineWindow | ReloadWindowFlag.Refresh);
                    break;
            }
        }

        #endregion

        #region 見つからない撮影機種

        /// <summary>
        /// Fills in a missing camera model or capture mode for the given items, under a cancellable
        /// wait window. Returns at once when content is null or no item lacks either value.
        /// </summary>
        void NormalizeCameraModelInfo(IEnumerable<Models.IDataAreaInfoContent> content)
        {
            if (content == null)
                return;
            // target is a deferred query, so Count evaluates the filter once here and
            // normalizecameramodelinfo evaluates it again when it enumerates.
            var target = content.Where(o => o.CameraModel == null || o.CaptureMode == null);
            if (target.Count() == 0)
                return;

            var d = new WaitWindow.WaitParams
            {
                caption = I18n.TextResources.s001_c99_no3001,
                cancelcaption = I18n.TextResources.s001_c99_no3002,
                showcancelafter = 3000,
                cancellablefunc = (o, ct) =>
                {
                    normalizecameramodelinfo(target, ct);
                    return null;
                }
            };
            WaitWindow.DoWait(d);
        }

        /// <summary>
        /// Reads each item's EXIF model data and updates the in-memory item at once. It collects
        /// one UPDATE statement per item and sends them all as a single batch. For Id 5 with no
        /// model, where the EXIF model is A'B and the mode is 2, the line is UPDATE ... SET
        /// col_camera_model = 'A''B', col_capture_mode = 2 WHERE id = 5;
        /// </summary>
        void normalizecameramodelinfo(IEnumerable<Models.IDataAreaInfoContent> content, CancellationToken ct)
        {
            string dir = AppSettings.Default.ImageFileDir;
            var r = new ImageUtils.ExifReader();
            var sb = new StringBuilder();
            string format_model_is_null = "UPDATE tbl_pictures_information SET col_camera_model = '{0}', col_capture_mode = {1} WHERE id = {2};" + Environment.NewLine;
            string format_model_is_not_null = "UPDATE tbl_pictures_information SET col_capture_mode = {0} WHERE id = {1};" + Environment.NewLine;
            foreach (var o in content)
            {
                // Breaking on cancellation still falls through to the write below, so the
                // statements collected before the cancel are saved.
                if (ct.IsCancellationRequested)
                    break;

                // The image path joins the configured image directory with the file name part of
                // the thumbnail path.
                var result = r.ReadModel(Path.Combine(dir, Path.GetFileName(o.ThumbnailPath)));
                // Files for which ReadModel returns null are skipped, so their items keep null
                // values and are picked up again on the next tab selection.
                if (result == null)
                    continue;
                o.CaptureMode = (int)result.capturemode;
                if (o.CameraModel == null)
                {
                    o.CameraModel = result.model;
                    // Single quotes in the model text are doubled so the text stays inside the SQL
                    // string literal.
                    sb.AppendFormat(format_model_is_null, result.model.Replace("'", "''"), result.capturemode, o.Id);
                }
                else {
                    sb.AppendFormat(format_model_is_not_null, result.capturemode, o.Id);
                }
            }

            // When no item produced a statement, no database write is attempted.
            if (sb.Length == 0)
                return;

            var dbw = new SimpleDBAccess.SimpleDBWriter();
            var cmd = dbw.NewCommand();
            cmd.kind = SimpleDBAccess.SimpleDBWriter.CommandKind.SqlUpdate;
            // With the SqlUpdate kind, the tablename field carries the whole SQL batch text rather
            // than a table name.
            cmd.tablename = sb.ToString();
            dbw.CommandList.Add(cmd);
            dbw.DoWrite();
        }

        #endregion

        #region IPC

        /// <summary>
        /// Server and client both derive the channel name from the entry assembly's name, so
        /// instances of the same executable meet on the same channel.
        /// </summary>
        static string ipcchannelname { get { return Assembly.GetEntryAssembly().GetName().Name; } }
        static string ipcclassname { get { return typeof(ipcclass).FullName; } }

        /// <summary>
        /// Publishes an ipcclass instance under a fixed object name, so a second process can hand
        /// this window its command-line arguments. The callback opens tabs in always mode, so
        /// forwarded requests open tabs whatever their /opentab value, and it can also raise the
        /// patient CSV notice. Any exception in the callback is swallowed.
        /// </summary>
        void RegisterIpc()
        {
            var o = new ipcclass();
            o.context = SynchronizationContext.Current;
            o.cb = s =>
            {
                try
                {
                    OpenTabsByCommandLineArgs(s as string[], IpcOpenTabMode.always);
                    NotifyPatientInfoFolderRegistByCommandLineArgs(s as string[]);
                }
                catch
                {
                }
            };
            var channel = new IpcServerChannel(ipcchannelname);
            // The second argument asks the remoting channel to ensure security.
            ChannelServices.RegisterChannel(channel, true);
            RemotingServices.Marshal(o, ipcclassname, typeof(ipcclass));
        }

        /// <summary>
        /// The client side, used by another process to forward its arguments. Any failure, such as
        /// no running server, is swallowed, so the caller gets no signal that delivery failed.
        /// </summary>
        public static void InvokeIpc(string[] args)
        {
            try
            {
                var channel = new IpcClientChannel();
                ChannelServices.RegisterChannel(channel, true);
                (Activator.GetObject(typeof(ipcclass), "ipc://" + ipcchannelname + "/" + ipcclassname) as ipcclass)?.proc(args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Skips args[0] and matches each remaining argument against a /kind= prefix for every
        /// kind, case-sensitively. For example, /patientid=123 gives kind patientid and value 123,
        /// while /date= gives kind date with an empty value.
        /// </summary>
        List<IpcTabInfoClass> ExtractIpcTabInfosFromCommandLineArgs(string[] args)
        {
            var r = new List<IpcTabInfoClass>();
            var kinds = Enum.GetValues(typeof(IpcTabInfoKind)) as IpcTabInfoKind[];
            foreach (var s in args.Skip(1))
            {
                foreach (var kind in kinds)
                {
                    var prefix = "/" + kind.ToString() + "=";
                    if (s.StartsWith(prefix))
                    {
                        r.Add(new IpcTabInfoClass { kind = kind, value = s.Substring(prefix.Length) });
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Removes any equal entry before appending, so each kind and value pair is held once and
        /// sits at the end of the list. The info text block's Tag takes the kind of the newest
        /// entry, or null when the list is empty.
        /// </summary>
        void RegisterIpcTabInfos(IEnumerable<IpcTabInfoClass> infos)
        {
            foreach (var info in infos)
            {
                ipctabinfolist.RemoveAll(o => o.kind == info.kind && o.value == info.value);
                ipctabinfolist.Add(info);
            }
            var last = ipctabinfolist.LastOrDefault();
            TextBlockIpcInfo.Tag = last?.kind.ToString();
        }

        /// <summary>
        /// Copies and clears the pending list before opening tabs, so the list is empty afterwards
        /// even if an entry fails to open. Entries open in list order, and each one is selected, so
        /// the last entry's tab ends up selected.
        /// </summary>
        void OpenIpcTabs()
        {
            var current = new List<IpcTabInfoClass>(ipctabinfolist);
            ClearIpcTabInfos();
            foreach (var info in current)
            {
                switch (info.kind)
                {
                    case IpcTabInfoKind.patientid:
                        var pid = info.value;
                        // An empty patient id looks up the status row whose code is null. The
                        // pattern match opens a tab only when exactly one such row is found.
                        if (new Models.LinqDBAccess { cbfunc = ctx => pid.Length > 0 ? ctx.GetTable<Models.VPatientsPictureStatus>().SingleOrDefault(t => t.Code == pid && !t.DeletFlag) : ctx.GetTable<Models.VPatientsPictureStatus>().SingleOrDefault(t => t.Code == null && !t.DeletFlag) }.DoAccess() is Models.VPatientsPictureStatus data)
                            ListAreaUser_DoOpenTabProc(data, true);
                        break;
                    case IpcTabInfoKind.date:
                        var s = info.value;
                        if (s.Length > 0)
                        {
                            DateTime d;
                            // A date value that is not exactly eight yyyyMMdd digits is dropped
                            // silently; an empty value opens the tab for pictures without a
                            // capture date.
                            if (DateTime.TryParseExact(s, "yyyyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
                                ListAreaCarender_DoOpenTabProc(d);
                        }
                        else
                            ListAreaCarender_DoOpenTabProc(null);
                        break;
                }
            }
        }

        void ClearIpcTabInfos()
        {
            ipctabinfolist.Clear();
            TextBlockIpcInfo.Tag = null;
        }

        void ButtonOpenIpcTabs_Click(object sender, RoutedEventArgs e)
        {
            OpenIpcTabs();
        }

        void ButtonClearIpcTabInfos_Click(object sender, RoutedEventArgs e)
        {
            ClearIpcTabInfos();
        }

        #endregion

        #region コマンドラインオプション /closealltabs /opentab=XX /patientid=XX /date=yyyymmdd

        /// <summary>
        /// /closealltabs is handled before new requests are registered, so the new requests survive
        /// it. Tabs open only when the requested mode is at least the given minimum, compared by
        /// enum value.
        /// </summary>
        void OpenTabsByCommandLineArgs(string[] args, IpcOpenTabMode minimum_mode_to_open_tab)
        {
            if (args.Skip(1).Contains("/closealltabs"))
            {
                CloseAllTabs();
                ClearIpcTabInfos();
            }
            var infos = ExtractIpcTabInfosFromCommandLineArgs(args);
            RegisterIpcTabInfos(infos);
            var mode = ExtractOpenTabModeFromCommandLineArgs(args);
            if (mode >= minimum_mode_to_open_tab)
                OpenIpcTabs();
        }

        IpcOpenTabMode ExtractOpenTabModeFromCommandLineArgs(string[] args)
        {
            var prefix = "/opentab=";
            // The last /opentab argument wins. With none present, s is null, TryParse fails and
            // the mode falls back to startup.
            var s = args.Skip(1).LastOrDefault(o => o.StartsWith(prefix))?.Substring(prefix.Length);
            IpcOpenTabMode r;
            if (Enum.TryParse(s, out r))
                return r;
            return IpcOpenTabMode.startup;
        }

        #endregion

        #region 外部サービス

        void InitializeExternalServices()
        {
            NormalizeExternalServiceMenu();
        }
        /// <summary>
        /// Does nothing when the tab control's template has no content host or the selected content
        /// template has no such menu item.
        /// </summary>
        void NormalizeExternalServiceMenu()
        {
            // 患者カルテタブ内の「連携」メニューを表示/非表示する
            if ((DataAreaTab.Template.FindName("PART_SelectedContentHost", DataAreaTab) is ContentPresenter pttabcontent)
                && pttabcontent.ContentTemplate?.FindName("MenuItem_ExternalServices_DataAreaTab", pttabcontent) is MenuItem mi)
                NormalizeExternalServiceMenu(mi);
        }
        /// <summary>
        /// Shows each child item whose Tag is among the enabled services and hides the rest. The
        /// parent menu is shown only when at least one child is visible, and that result is
        /// returned.
        /// </summary>
        bool NormalizeExternalServiceMenu(MenuItem mi)
        {
            bool visible = false;
            var list = ExternalServices.ExternalServicesSettings.EnabledServices;
            foreach (var o in mi.Items.OfType<MenuItem>())
            {
                if (list.Contains(o.Tag as string))
                {
                    o.Visibility = Visibility.Visible;
                    visible = true;
                }
                else
                {
                    o.Visibility = Visibility.Collapsed;
                }
            }
            mi.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            return visible;
        }

        /// <summary>
        /// When a patient row or its extra row is missing, an empty object is used instead, so a
        /// URL is still built with fewer parameters. The base address depends on the debug setting.
        /// The parameters go after the # joined by &amp;, and a gender flag other than 0 or 1 adds
        /// no gender parameter.
        /// </summary>
        void InvokeOmnidoc(string code)
        {
            var info = new Models.LinqDBAccess { cbfunc = ctx => ctx.GetTable<Models.PatientsInformation>().SingleOrDefault(t => t.Code == code && !t.DeletFlag) }.DoAccess() as Models.PatientsInformation ?? new Models.PatientsInformation();
            var ext = new Models.LinqDBAccess { cbfunc = ctx => ctx.GetTable<Models.OmnidocPatientsInformation>().SingleOrDefault(t => t.PatientId == info.Id && !t.DeletFlag) }.DoAccess() as Models.OmnidocPatientsInformation ?? new Models.OmnidocPatientsInformation();
            var url = ExternalServices.ExternalServicesSettings.IsDebug ? "https://playground.omnidoc.fr/interop/drafts/new#" : "https://app.omnidoc.fr/interop/drafts/new#";
            var list = new List<string>();
            if (!string.IsNullOrEmpty(info.FirstName))
                list.Add("patient_birth_name=" + Uri.EscapeDataString(info.FirstName));
            if (!string.IsNullOrEmpty(info.FamilyName))
                list.Add("patient_first_name=" + Uri.EscapeDataString(info.FamilyName));
            if (info.GenderFlag == 0)
                list.Add("patient_gender=M");
            if (info.GenderFlag == 1)
                list.Add("patient_gender=F");
            if (info.BirthDate != null)
                list.Add("patient_birth_date=" + info.BirthDate.Value.ToString("yyyy-MM-dd"));
            if (ext.Nir != null)
            {
                list.Add("patient_nir=" + ext.Nir);
                // The regime parameter is sent only together with the NIR and defaults to 01 when
                // it is null.
                list.Add("patient_regime=" + (ext.Regime ?? "01"));
            }
            url += string.Join("&", list);
            // UseShellExecute hands the URL to the shell, which opens it with the default handler
            // for the scheme.
            var psi = new ProcessStartInfo { FileName = url, UseShellExecute = true };
            Process.Start(psi);
        }

        /// <summary>
        /// Collects the physical file path of each non-deleted picture into a WIA vector and opens
        /// the WIA photo printing wizard. Ids with no matching row make Rows[0] throw; that
        /// exception is swallowed and the id is skipped. The wizard is shown even when no path was
        /// collected.
        /// </summary>
        void DoPicturePrint(IEnumerable<int> ids)
        {
            var v = new WIA.Vector();
            foreach (var id in ids)
            {
                try
                {
                    var dbr = new SimpleDBAccess.SimpleDBReader();
                    dbr.tablename = "tbl_pictures_information";
                    dbr.fields.Add("col_file_physical_name");
                    dbr.where.format = "id = @id AND col_delete_flag = 0";
                    dbr.where.args.Add("@id", id);
                    var path = Path.Combine(AppSettings.Default.ImageFileDir, dbr.DoRead().Rows[0][0].ToString());
                    v.Add(path);
                }
                catch
                {
                }
            }
            var p = new WIA.CommonDialog();
            p.ShowPhotoPrintingWizard(v);
        }

        #endregion

        #region 患者情報フォルダ登録

        /// <summary>
        /// With no folder-registration config, no polling is set up. The timer callback is posted
        /// back to this window's context. If the file exists, the notice is shown. Otherwise the
        /// timer continues only while no notice is up, so polling waits while a notice is shown.
        /// </summary>
        void InitializePatientInfoFolderRegist()
        {
            var config = AppSettings.Default.PatientInfoFolderRegistConfig;
            if (config == null)
                return;
            var context = SynchronizationContext.Current;
            _pifrc = new PatientInfoFolderRegistClass { config = config, cb = exists => context.Post(o =>
            {
                    if (exists)
                        NotifyPatientInfoFolderRegist();
                    else if (StackPanelPatientInfoFolderRegist.Tag == null)
                        _pifrc?.ContinueTimer();
            }, null) };
            _pifrc.StartTimer(0.1);
        }

        /// <summary>
        /// The field is cleared so later callbacks that use _pifrc?. do nothing.
        /// </summary>
        void DeinitializePatientInfoFolderRegist()
        {
            _pifrc?.DisposeTimer();
            _pifrc = null;
        }

        /// <summary>
        /// Hides the notice and runs the bulk registration with the config passed as the sender. It
        /// then clears the Tag so a new notice can appear, and restarts polling.
        /// </summary>
        void ButtonPatientInfoFolderRegist_Click(object sender, RoutedEventArgs e)
        {
            var sp = StackPanelPatientInfoFolderRegist;
            sp.Visibility = Visibility.Collapsed;
            MenuItem_PatientInfoBulkRegist_Click(_pifrc?.config, null);
            sp.Tag = null;
            _pifrc?.StartTimer(0.1);
        }

        /// <summary>
        /// The /notifypatientcsv argument, which may arrive through IPC, shows the notice and stops
        /// the polling timer.
        /// </summary>
        void NotifyPatientInfoFolderRegistByCommandLineArgs(string[] args)
        {
            if (args.Skip(1).Contains("/notifypatientcsv"))
            {
                NotifyPatientInfoFolderRegist();
                _pifrc?.StopTimer();
            }
        }

        /// <summary>
        /// A non-null Tag marks the notice as shown, so repeated notifications are ignored.
        /// ClearValue drops the Collapsed value set by the button, so the panel's visibility again
        /// comes from its style or markup.
        /// </summary>
        void NotifyPatientInfoFolderRegist()
        {
            var sp = StackPanelPatientInfoFolderRegist;
            if (sp.Tag != null)
                return;
            sp.ClearValue(VisibilityProperty);
            sp.Tag = new object();
        }

        #endregion

        #region 一覧領域

        /// <summary>
        /// Mirrors the saved UseTrash setting; ShowTrash opens a trash tab only while this is true.
        /// </summary>
        bool usetrash;
        /// <summary>
        /// Pending tab requests from IPC or the command line, with the newest at the end;
        /// OpenIpcTabs drains the list.
        /// </summary>
        List<IpcTabInfoClass> ipctabinfolist = new List<IpcTabInfoClass>();
        PatientInfoFolderRegistClass _pifrc;

        /// <summary>
        /// The filter matches case-insensitively when the filter text appears in the code, family
        /// plus first name, full name or family plus first kana. Null fields count as empty
        /// strings. Empty filter text matches every row, because IndexOf of an empty string returns
        /// 0.
        /// </summary>
        void InitializeListArea_User()
        {
            cvs_User = new CollectionViewSource();
            cvs_User.Filter += (s, e) =>
            {
                var v = e.Item as VPatientsPictureStatus;
                e.Accepted = new[] { v.Code, v.FamilyName + v.FirstName, v.FullName, v.FamilyNameKana + v.FirstNameKana }.Any(o => (o ?? "").IndexOf(textBoxNameFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            };
            ReloadWindow(ReloadWindowFlag.UserList);
        }

        void InitializeListArea_Calender()
        {
            cvs_Calender = new CollectionViewSource();
            ReloadWindow(ReloadWindowFlag.CalenderList);
        }

        void InitializeListArea_Search()
        {
            gridSearch.DataContext = new SearchCondition();
        }

        /// <summary>
        /// Applies at most one sort description, for the chosen column, and shows the sort arrow
        /// only on the column whose SortMemberPath matches.
        /// </summary>
        void SortUser()
        {
            cvs_User.View.SortDescriptions.Clear();
            if (_sd_user_prop != null)
                cvs_User.View.SortDescriptions.Add(new SortDescription(_sd_user_prop, sd_User_sd));
            foreach (var c in ListAreaDataGrid_User.Columns)
                c.SortDirection = c.SortMemberPath == _sd_user_prop ? sd_User_sd : (ListSortDirection?)null;
        }

        void SortCalender()
        {
            // 年 > 月 > 日 の順（降順では年・月の行を先頭に）、撮影日なしは昇順で先頭・降順で末尾
            int m = sd_Calender == ListSortDirection.Ascending ? 0 : 99, sign = m == 0 ? 1 : -1;
            // Builds a yyyyMMdd-like number, with a missing month or day replaced by m. With Year
            // 12, Month 3 and no Day, the key is 120300 ascending, ahead of that month's days, and
            // 120399 descending. The descending key is negated by sign, so that month row comes
            // before its days.
            Func<VDatesPictureStatus, int> key = d => d.Year == null ? -1 : (d.Year.Value * 100 + (d.Month ?? m)) * 100 + (d.Day ?? m);
            ((ListCollectionView)cvs_Calender.View).CustomSort = Comparer<VDatesPictureStatus>.Create((a, b) => sign * key(a).CompareTo(key(b)));
        }

        /// <summary>
        /// Handled stops the DataGrid's own sort. Clicking the same column again flips the
        /// direction; clicking a different column starts ascending.
        /// </summary>
        void ListAreaDataGrid_User_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            sd_User_sd = e.Column.SortMemberPath == _sd_user_prop && sd_User_sd == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _sd_user_prop = e.Column.SortMemberPath;
            SortUser();
        }

        /// <summary>
        /// Any column header just flips the single date-based order, since the calendar uses one
        /// custom comparer.
        /// </summary>
        void ListAreaGataGridCalender_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            sd_Calender = sd_Calender == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortCalender();
        }

        /// <summary>
        /// The name filter is applied only when the button is clicked; typing alone does not
        /// refresh the view.
        /// </summary>
        void buttonNameFilter_Click(object sender, RoutedEventArgs e)
        {
            cvs_User.View.Refresh();
        }

        void ListAreaDataGridRow_User_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender as DataGridRow)?.Item is VPatientsPictureStatus data)
                ListAreaUser_DoOpenTabProc(data, true);
        }

        void ListAreaDataGridRow_Calender_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Rows with key 3 must carry Year, Month and Day, since all three are read with
            // .Value. Key 0 opens the no-date tab, and any other key does nothing.
            var d = (sender as DataGridRow)?.Item as VDatesPictureStatus;
            if (d?.TemplateSelectKey == 3)
                ListAreaCarender_DoOpenTabProc(new DateTime(d.Year.Value, d.Month.Value, d.Day.Value));
            else if (d?.TemplateSelectKey == 0)
                ListAreaCarender_DoOpenTabProc(null);
        }

        // b: 開いたタブを選択する
        void ListAreaUser_DoOpenTabProc(VPatientsPictureStatus data, bool b)
        {
            // Patients without a code share the tab identified by an empty string. The possibly
            // null code is passed as the extra data, and MakeDataAreaInfo filters on it.
            OpenDataAreaTab(kind_user, data.Code ?? "", data.Code, b);
        }

        void ListAreaCarender_DoOpenTabProc(DateTime? date)
        {
            // The tab identifier is the yyyyMMdd text, or an empty string for the no-date tab.
            OpenDataAreaTab(kind_calender, date?.ToString("yyyyMMdd") ?? "", date, true);
        }

        // 検索条件（gridSearch の DataContext）
        public class SearchCondition
        {
            /// <summary>
            /// A null property places no constraint on the search; age values are kept as text and
            /// parsed only when used.
            /// </summary>
            public string Category { get; set; }
            public string PatientName { get; set; }
            public string PatientCode { get; set; }
            public string AgeFrom { get; set; }
            public string AgeTo { get; set; }
            public int? Gender { get; set; }
            public string PartsName { get; set; }
            public DateTime? CaptureDateFrom { get; set; }
            public DateTime? CaptureDateTo { get; set; }

            /// <summary>
            /// The properties are strings and value types, so the shallow copy gives the opened tab
            /// a snapshot that later edits to the search form do not change.
            /// </summary>
            public SearchCondition Clone()
            {
                return (SearchCondition)MemberwiseClone();
            }

            /// <summary>
            /// Joins the non-null parts with spaces. Age and date ranges are shown as from-to when
            /// either end is set, and gender 0 or 1 maps to its resource text. For example,
            /// PatientName X with AgeFrom 20 and no AgeTo gives X 20-.
            /// </summary>
            public override string ToString()
            {
                var f = I18n.DateFormatResouces.DateFormat;
                return string.Join(" ", new[] { Category, PatientName, PatientCode, AgeFrom == null && AgeTo == null ? null : AgeFrom + "-" + AgeTo,
                    Gender == 0 ? I18n.TextResources.s010_c02_no1002 : Gender == 1 ? I18n.TextResources.s010_c02_no1003 : null, PartsName,
                    CaptureDateFrom == null && CaptureDateTo == null ? null : CaptureDateFrom?.ToString(f) + "-" + CaptureDateTo?.ToString(f) }.Where(o => o != null));
            }
        }

        void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            var c = gridSearch.DataContext as SearchCondition;
            // The condition's text is the tab identifier, so a search with the same text reuses
            // the existing tab and its earlier snapshot.
            OpenDataAreaTab(kind_search, c.ToString(), c.Clone(), true);
        }

        void buttonClearCondition_Click(object sender, RoutedEventArgs e)
        {
            gridSearch.DataContext = new SearchCondition();
        }

        // 年齢・撮影日の範囲が逆なら検索できない（条件を作り直した後・日付の選択後）
        void Age_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            int from, to;
            // The non-short-circuit & makes both TryParse calls run, so from and to are both
            // assigned before they are compared. AgeFrom 30 with AgeTo 20 disables the button,
            // non-numeric ages never do, and a null date on either side compares as false.
            if (gridSearch.DataContext is SearchCondition c)
                buttonSearch.IsEnabled = !(int.TryParse(c.AgeFrom, out from) & int.TryParse(c.AgeTo, out to) && from > to || c.CaptureDateFrom > c.CaptureDateTo);
        }

        void CaptureDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Age_TargetUpdated(sender, e);
        }

        void slider_minus_Click(object sender, RoutedEventArgs e)
        {
            // The slider keeps its value within its minimum and maximum, so repeated clicks stop
            // at the ends.
            slider_zoom.Value -= slider_zoom.SmallChange;
        }

        void slider_plus_Click(object sender, RoutedEventArgs e)
        {
            slider_zoom.Value += slider_zoom.SmallChange;
        }

        void SaveListAreaSelectedTab()
        {
            // Saved immediately so the next start can reopen the same list tab.
            UserSettings.Default.ListAreaSelectedTab = ListAreaTab.SelectedIndex;
            UserSettings.Default.Save();
        }

        void RestoreListAreaSelectedTab()
        {
            ListAreaTab.SelectedIndex = UserSettings.Default.ListAreaSelectedTab;
        }

        /// <summary>
        /// Reloads the parts of the window chosen by flags. Tabs are rebuilt when TabData or
        /// UserList is set; otherwise only trash tabs are rebuilt, and only when TrashTab is set.
        /// Tabs are walked from the end so that RemoveAt does not shift entries still to be
        /// visited.
        /// </summary>
        void ReloadWindow(ReloadWindowFlag flags)
        {
            // タブの内容の再読込はマスタ取込・リストア後にもあるので、分類決定画面のマスタも読み直させる
            if ((flags & (ReloadWindowFlag.ResetCategoryDetermineWindow | ReloadWindowFlag.TabData)) != 0)
                CategoryDetermineWindow.ResetCache();
            if (flags.HasFlag(ReloadWindowFlag.ClearUserListNameFilter))
                textBoxNameFilter.Text = "";
            if (flags.HasFlag(ReloadWindowFlag.UserList))
            {
                // The list comes back ordered by code, and SortUser then reapplies the column sort
                // the user chose.
                cvs_User.Source = new LinqDBAccess { cbfunc = c => c.GetTable<VPatientsPictureStatus>().Where(t => !t.DeletFlag).OrderBy(t => t.Code).ToList() }.DoAccess();
                ListAreaDataGrid_User.ItemsSource = cvs_User.View;
                SortUser();
            }
            if (flags.HasFlag(ReloadWindowFlag.CalenderList))
            {
                cvs_Calender.Source = new LinqDBAccess { cbfunc = c => c.GetTable<VDatesPictureStatus>().Where(t => !t.DeletFlag).ToList() }.DoAccess();
                ListAreaDataGrid_Calender.ItemsSource = cvs_Calender.View;
                SortCalender();
            }
            // 患者情報・画像の患者の変更（UserList）もタブの内容（名前・画像）に及ぶ。患者がいなくなったタブは閉じる
            bool all = (flags & (ReloadWindowFlag.TabData | ReloadWindowFlag.UserList)) != 0;
            // When close is true, MakeDataAreaInfo returns null for a user tab whose patient no
            // longer exists, and that tab is removed.
            bool close = (flags & (ReloadWindowFlag.CloseNonExistentUserTab | ReloadWindowFlag.UserCalenderSubList)) != 0;
            // Saved first because replacing and removing items can move the selection. The index
            // is clamped afterwards, giving -1, no selection, when every tab is gone.
            int selected = DataAreaTab.SelectedIndex;
            for (int i = dataareainfos.Count - 1; i >= 0; i--)
            {
                var o = dataareainfos[i];
                if (!all && !(o.Kind == kind_trash && flags.HasFlag(ReloadWindowFlag.TrashTab)))
                    continue;
                var info = MakeDataAreaInfo(o.Kind, o.Identifier, o.AddData, close);
                if (info == null)
                    dataareainfos.RemoveAt(i);
                else
                    dataareainfos[i] = info;
            }
            DataAreaTab.SelectedIndex = Math.Min(selected, dataareainfos.Count - 1);
        }

        #endregion

        #region データ領域（タブ）

        /// <summary>
        /// A tab is identified by its kind together with its identifier string.
        /// </summary>
        const int kind_user = 1, kind_calender = 2, kind_search = 3, kind_trash = 4;
        ObservableCollection<DataAreaInfo> dataareainfos = new ObservableCollection<DataAreaInfo>();

        /// <summary>
        /// An open tab with the same kind and identifier is reused as it is, without rebuilding its
        /// content.
        /// </summary>
        void OpenDataAreaTab(int kind, string identifier, object adddata, bool select)
        {
            var info = dataareainfos.FirstOrDefault(o => o.Kind == kind && o.Identifier == identifier);
            if (info == null)
                dataareainfos.Add(info = MakeDataAreaInfo(kind, identifier, adddata, false));
            if (select)
                DataAreaTab.SelectedItem = info;
        }

        // タブの内容を DB から作る（closemissing: 患者がいなければ null）
        DataAreaInfo MakeDataAreaInfo(int kind, string identifier, object adddata, bool closemissing)
        {
            var info = new DataAreaInfo { Kind = kind, Identifier = identifier, AddData = adddata, ItemTemplateType = kind == kind_trash ? 1 : 0 };
            bool mark = markfilter_on;
            var code = adddata as string;
            var date = adddata as DateTime?;
            var cond = adddata as SearchCondition;
            var content = new LinqDBAccess { cbfunc = c =>
            {
                if (kind == kind_trash)
                {
                    enum_trashtype tt;
                    // If the saved sort text does not parse, tt keeps the enum's default value.
                    Enum.TryParse(UserSettings.Default.TrashSortSelection, out tt);
                    var t0 = c.GetTable<VPicturesInformation_Trash>().Where(t => !t.DeletFlag);
                    return (tt == enum_trashtype.PatientId ? t0.OrderBy(t => t.PatientCode).ThenBy(t => t.CaptureDate) : tt == enum_trashtype.CaptureDate ? t0.OrderByDescending(t => t.CaptureDate) : t0.OrderByDescending(t => t.TrashDate)).ToList();
                }
                var q = c.GetTable<VPicturesInformation>().Where(t => !t.DeletFlag && (!mark || t.IsMarked));
                if (kind == kind_user)
                    q = code == null ? q.Where(t => t.PatientCode == null || t.PatientCode == "") : q.Where(t => t.PatientCode == code);
                if (kind == kind_calender)
                {
                    var next = date?.AddDays(1);
                    // A day covers [date, date + 1 day), so any capture time on that date matches.
                    q = date == null ? q.Where(t => t.CaptureDate == null) : q.Where(t => t.CaptureDate >= date && t.CaptureDate < next);
                }
                if (cond != null)
                {
                    if (cond.Category != null)
                        q = q.Where(t => t.CategoryName.Contains(cond.Category) || t.CategoryNameEn.Contains(cond.Category));
                    if (cond.PatientName != null)
                        q = q.Where(t => t._FullName.Contains(cond.PatientName) || t._FullNameEn.Contains(cond.PatientName) || t.FamilyNameKana.Contains(cond.PatientName) || t.FirstNameKana.Contains(cond.PatientName));
                    if (cond.PatientCode != null)
                        q = q.Where(t => t.PatientCode.Contains(cond.PatientCode));
                    if (cond.Gender != null)
                        q = q.Where(t => t.GenderFlag == cond.Gender);
                    if (cond.PartsName != null)
                        q = q.Where(t => t.PartsNameText.Contains(cond.PartsName));
                    // The end date is made exclusive by adding a day, so pictures from any time on
                    // the chosen last day are included.
                    var to = cond.CaptureDateTo?.AddDays(1);
                    if (cond.CaptureDateFrom != null)
                        q = q.Where(t => t.CaptureDate >= cond.CaptureDateFrom);
                    if (to != null)
                        q = q.Where(t => t.CaptureDate < to);
                }
                var list = q.OrderBy(t => t.CaptureDate).ThenBy(t => t.Id).ToList();
                int from, until;
                // Age limits are applied in memory after the query runs. !(Age >= from) also
                // removes pictures whose age is null, so with AgeFrom 20, an age of 25 stays and a
                // null age is removed.
                if (cond != null && int.TryParse(cond.AgeFrom, out from))
                    list.RemoveAll(t => !(t.Age >= from));
                if (cond != null && int.TryParse(cond.AgeTo, out until))
                    list.RemoveAll(t => !(t.Age <= until));
                return list;
            } }.DoAccess() as System.Collections.IList ?? new List<VPicturesInformation>();
            info.Content = content;
            info.ContentSubTitle = string.Format(I18n.TextResources.s001_c50_no0005, content.Count);
            switch (kind)
            {
                case kind_user:
                    var p = new LinqDBAccess { cbfunc = c => code == null ? c.GetTable<VPatientsPictureStatus>().Where(t => t.Code == null && !t.DeletFlag).ToList() : c.GetTable<VPatientsPictureStatus>().Where(t => t.Code == code && !t.DeletFlag).ToList() }.DoAccess() as List<VPatientsPictureStatus>;
                    // Returns null only when closing is requested and the query succeeded with no
                    // rows. A null result from the query keeps the tab.
                    if (closemissing && p?.Count == 0)
                        return null;
                    var name = p?.LastOrDefault()?.FullName;
                    info.TabTitle = code == null ? I18n.TextResources.s001_c50_no0001 : name ?? code;
                    // The tooltip and content title are the code and name joined and trimmed, so a
                    // patient without a name shows just the code.
                    info.TabToolTip = info.ContentTitle = code == null ? info.TabTitle : (code + " " + name).Trim();
                    break;
                case kind_calender:
                    info.TabTitle = info.TabToolTip = info.ContentTitle = date?.ToString(I18n.DateFormatResouces.DateFormat) ?? I18n.TextResources.s001_c50_no0002;
                    break;
                case kind_search:
                    info.TabTitle = I18n.TextResources.s001_c50_no0003;
                    info.TabToolTip = info.ContentTitle = cond.ToString();
                    break;
                default:
                    info.TabTitle = info.TabToolTip = info.ContentTitle = I18n.TextResources.s001_c50_no0004;
                    break;
            }
            return info;
        }

        void DataAreaTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 中のリストボックスの選択変更は対象外
            if (e.OriginalSource == DataAreaTab)
                NormalizeCameraModelInfo((DataAreaTab.SelectedItem as DataAreaInfo)?.Content as IEnumerable<IDataAreaInfoContent>);
        }

        void ButtonCloseTab_Click(object sender, RoutedEventArgs e)
        {
            // The close button's data context is the tab's DataAreaInfo, so removing it from the
            // collection closes that tab.
            dataareainfos.Remove((sender as FrameworkElement).DataContext as DataAreaInfo);
        }

        void ListBoxItemEx_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking in the trash tab does nothing; only pictures in other tabs open.
            if (!IsTrashTabSelected() && (sender as ListBoxItem)?.Content is VPicturesInformation v)
                DoPicture(v.Id);
        }

        void CloseAllTabs()
        {
            dataareainfos.Clear();
        }

        void DataAreaSetMarkFilter(bool onoff)
        {
            // Changing the mark filter rebuilds every tab, because MakeDataAreaInfo reads
            // markfilter_on.
            markfilter_on = onoff;
            ReloadWindow(ReloadWindowFlag.TabData);
        }

        ListBoxEx FindDataAreaListBox()
        {
            // Returns null when no tab is selected or when the selected content template has not
            // created the list box.
            return DataAreaTab.SelectedItem != null && DataAreaTab.Template.FindName("PART_SelectedContentHost", DataAreaTab) is ContentPresenter cp
                ? cp.ContentTemplate?.FindName("DataAreaListBox", cp) as ListBoxEx : null;
        }

        bool IsTrashTabSelected()
        {
            return (DataAreaTab.SelectedItem as DataAreaInfo)?.Kind == kind_trash;
        }

        // false: 動画を除く（印刷用）
        List<int> GetSelectedPictureIds(bool movie)
        {
            // With movie false, only items whose IsMovie is explicitly false pass. Trash items are
            // not VPicturesInformation, so none of them pass. When no list box is found, the
            // result is an empty list.
            return FindDataAreaListBox()?.SelectedItems.OfType<IDataAreaInfoContent>().Where(o => movie || (o as VPicturesInformation)?.IsMovie == false).Select(o => o.Id).ToList() ?? new List<int>();
        }

        // 開いているタブの中の画像
        IEnumerable<VPicturesInformation> DataAreaItems(int pic_id)
        {
            // The same picture can appear in several open tabs; every copy is returned so updates
            // reach each tab.
            return dataareainfos.SelectMany(o => (IEnumerable<object>)o.Content).OfType<VPicturesInformation>().Where(o => o.Id == pic_id);
        }

        #endregion

        #region ゴミ箱

        void InitializeTrash()
        {
            // Rereads the saved setting, so it reflects the value SetUseTrash has just saved.
            usetrash = UserSettings.Default.UseTrash;
            NaviButtonTrash.Visibility = usetrash ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowTrash(bool show)
        {
            if (show && usetrash)
                OpenDataAreaTab(kind_trash, "trash", null, true);
            // The matches are copied first because the collection is changed while removing them.
            if (!show)
                foreach (var o in dataareainfos.Where(o => o.Kind == kind_trash).ToList())
                    dataareainfos.Remove(o);
        }

        void ToggleTrash()
        {
            // When the trash tab is selected this closes it; otherwise it opens or selects the
            // trash tab if the trash is enabled.
            ShowTrash(!IsTrashTabSelected());
        }

        void RestoreTrashPictures()
        {
            // Acts only on the trash tab with a selection. For ids 3 and 7, the statement ends
            // with WHERE id IN (3,7).
            var ids = GetSelectedPictureIds(true);
            if (!IsTrashTabSelected() || ids.Count == 0)
                return;
            var dbw = new SimpleDBAccess.SimpleDBWriter();
            var cmd = dbw.NewCommand();
            cmd.kind = SimpleDBAccess.SimpleDBWriter.CommandKind.SqlUpdate;
            cmd.tablename = "UPDATE tbl_pictures_information SET col_is_trash = 0, col_trash_date = NULL WHERE id IN (" + string.Join(",", ids) + ")";
            dbw.CommandList.Add(cmd);
            if (!dbw.DoWrite())
                MessageBox.Show(I18n.TextResources.s001_c50_no0006, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            // The lists and tabs are reloaded even after a failed write, so the display matches
            // whatever the database now holds.
            ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.TabData);
        }

        void DeleteCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is enabled only while the data area has keyboard focus and at least one item
            // is selected.
            e.CanExecute = DataAreaTab.IsKeyboardFocusWithin && GetSelectedPictureIds(true).Count > 0;
        }

        void DeleteCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem_FileDelete_Click(sender, e);
        }

        #endregion

        #region 画像

        private sealed partial class ThumbnailRefreshState
        {
            /// <summary>
            /// Carries the window and the picture id to the posted thumbnail refresh and to the
            /// orientation updater as its context.
            /// </summary>
            internal MainWindow Owner;
            internal int PictureId;
        }

        void UpdateMark(int pic_id, bool ismarked)
        {
            // Updates the mark on every open tab's copy of the picture.
            foreach (var o in DataAreaItems(pic_id))
                o.IsMarked = ismarked;
        }

        // degree: 右回りの角度、0 は撮影時の向きに戻す
        void RotateImages(IEnumerable<int> pic_ids, int degree)
        {
            var ctx = SynchronizationContext.Current;
            // EXIF orientation values in clockwise order: 1 upright, 6 turned 90, 3 turned 180, 8
            // turned 270.
            var ori = new[] { 1, 6, 3, 8 };
            foreach (var id in pic_ids)
            {
                var pi = new LinqDBAccess { cbfunc = c => c.GetTable<PicturesInformation>().SingleOrDefault(t => t.Id == id && !t.DeletFlag) }.DoAccess() as PicturesInformation;
                if (pi == null)
                    continue;
                // An unknown or missing orientation counts as index 0. The 90-degree steps are
                // added modulo 4, with +4 keeping the index non-negative. For example, orientation
                // 6 (index 1) with degree -90 gives (1 - 1 + 4) % 4 = 0, which is orientation 1.
                int? ori_new = degree == 0 ? pi.OrientationOrg : ori[(Math.Max(Array.IndexOf(ori, pi.Orientation ?? 1), 0) + degree / 90 % 4 + 4) % 4];
                var state = new ThumbnailRefreshState { Owner = this, PictureId = id };
                // A null result from the update skips the in-memory change and the thumbnail
                // refresh for that picture.
                if (new LinqDBAccess { cbfunc = new OrientationUpdater { ori_new = ori_new, Context = state }.UpdateOrientation }.DoAccess() == null)
                    continue;
                foreach (var o in DataAreaItems(id))
                    o.Orientation = ori_new;
                // Posted so the thumbnail refresh runs after the current work on this context.
                ctx.Post(state.RefreshThumbnail, null);
            }
            // Open picture windows are reloaded once, after all rotations have been applied.
            UpdatePicturesWindow();
        }

        void DoPicture(int pic_id)
        {
            DoPicture(new List<int> { pic_id });
        }

        void DoPicture(List<int> pic_ids)
        {
            // Each call opens a new picture window owned by this window; an empty list opens
            // nothing.
            if (pic_ids.Count > 0)
                new PictureWindow(ThisFunc) { Owner = this }.ShowPictures(pic_ids);
        }

        #endregion

        #region 複数画像表示

        /// <summary>
        /// Created on first show and hidden rather than closed, so its items persist until
        /// ClosePicturesWindow.
        /// </summary>
        PicturesWindow pictureswindow;

        void InitializeFrameworkElementListboxItemAllowDrop()
        {
            // データ領域のタブ
            DataAreaTab.ItemsSource = dataareainfos;
            // サムネイルのドラッグ中は PicturesWindow へのドロップを許可する
            FrameworkElementListboxItemAllowDrop.Tag = new Action<string>(format => pictureswindow?.SetItemParentAllowDrop(format));
        }

        void SetPicturesWindowVisible(bool visible)
        {
            if (!visible)
            {
                pictureswindow?.Hide();
                return;
            }
            if (pictureswindow == null)
                pictureswindow = new PicturesWindow { OwnerFunc = ThisFunc };
            pictureswindow.Show();
            pictureswindow.Activate();
        }

        void TogglePicturesWindowVisible()
        {
            // A window that is missing or hidden is shown; a visible one is hidden.
            SetPicturesWindowVisible(pictureswindow?.IsVisible != true);
        }

        void AppendPicturesToPicturesWindow(List<int> pic_ids)
        {
            // Showing first guarantees the window exists before items are appended.
            SetPicturesWindowVisible(true);
            pictureswindow.AppendItems(pic_ids);
        }

        void ClosePicturesWindow()
        {
            pictureswindow?.Close(true);
            // Cleared so the next show creates a fresh window. The owned windows are copied first
            // because closing them changes OwnedWindows.
            pictureswindow = null;
            foreach (var o in OwnedWindows.OfType<PictureWindow>().ToList())   // リストア・フォルダ移動の前に画像を開放する
                o.Close();
        }

        void UpdatePicturesWindow()
        {
            // Reloads the multi-image window's items and every open single picture window, for
            // example after a rotation.
            pictureswindow?.ReloadItems(pictureswindow.UpdateItems());
            foreach (var o in OwnedWindows.OfType<PictureWindow>())
                o.ReloadPicture();
        }

        void UpdatePicturesWindowMark(int pic_id, bool ismarked)
        {
            pictureswindow?.UpdateMark(pic_id, ismarked);
        }

        #endregion

        #region カメラ

        /// <summary>
        /// Non-null while automatic import is on; cameraconnected holds the connection state seen
        /// on the previous tick.
        /// </summary>
        DispatcherTimer cameraauto;
        bool cameraconnected;

        // カメラ自動取込: カメラがつながったら取込を始める
        void SwitchCamerAuto()
        {
            if (cameraauto != null)
            {
                CameraAutoStop();
                return;
            }
            cameraconnected = false;
            cameraauto = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            cameraauto.Tick += (s, e) =>
            {
                // 取込画面などモーダル画面の表示中は見ない（その間もタイマーは動くので、取込や再読込が入れ子になる）
                if (ComponentDispatcher.IsThreadModal)
                    return;
                bool connected = CameraLink.CameraDevice.IsConnected;
                if (connected && !cameraconnected)
                {
                    cameraconnected = true;
                    // A positive count from the import means new pictures, so the lists and tabs
                    // are reloaded.
                    if (CameraComWindow.DoCameraCom(true) > 0)
                        ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.TabData);
                }
                // Stores the state read before the import, so a disconnect during the import is
                // seen on the next tick.
                cameraconnected = connected;
            };
            cameraauto.Start();
            // The button's Tag holds True or False as text, showing whether automatic import is
            // running.
            NaviButtonCameraComAuto.Tag = true.ToString();
        }

        void CameraAutoStop()
        {
            cameraauto?.Stop();
            cameraauto = null;
            NaviButtonCameraComAuto.Tag = false.ToString();
        }

        void OpenCameraComWindow()
        {
            if (CameraComWindow.DoCameraCom(false) > 0)
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.TabData);
        }

        void button_retrive_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_PictureImport_Click(sender, e);
        }

        #endregion
    }

    /// <summary>
    /// サムネイル画像（小さく読み込み、Orientation の向きに回す。動画は null）
    /// </summary>
    public class ThumbnailConverter : IValueConverter
    {
        /// <summary>
        /// Accepts a normal or trash picture. Movies, null and any other type give null, because
        /// the IsMovie chain falls back to true. OnLoad decodes the whole file during EndInit.
        /// IgnoreImageCache rereads the file rather than reusing a cached image of the same URI.
        /// Decoding at 320 pixels wide keeps the thumbnail small, and Freeze makes the image usable
        /// from other threads. Any load failure also returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = value as VPicturesInformation;
            var t = value as VPicturesInformation_Trash;
            if (v?.IsMovie ?? t?.IsMovie ?? true)
                return null;
            var o = v != null ? v.Orientation : t.Orientation;
            try
            {
                var b = new BitmapImage();
                b.BeginInit();
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                b.DecodePixelWidth = 320;
                // Maps EXIF values 6, 3 and 8 to the matching clockwise rotation; every other
                // value is shown unrotated.
                b.Rotation = o == 6 ? Rotation.Rotate90 : o == 3 ? Rotation.Rotate180 : o == 8 ? Rotation.Rotate270 : Rotation.Rotate0;
                b.UriSource = new Uri(((IDataAreaInfoContent)value).ThumbnailPath);
                b.EndInit();
                b.Freeze();
                return b;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way; bindings must not write back through it.
            throw new NotSupportedException();
        }
    }
}
