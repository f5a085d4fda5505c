using ImageUtils = DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using ExternalServices = DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using I18n = DORDARIO.DzIMAGE.DzImageViewer.I18n;
using Models = DORDARIO.DzIMAGE.DzImageViewer.Models;
using SimpleDBAccess = DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.Collections.Generic;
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
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using WIA;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public partial class MainWindow : Window
    {
        #region もろもろ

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

                if (new Models.LinqDBAccess { cbfunc = c => c.GetTable<Models.VPicturesInformation_Trash>().Where(t => !t.DeletFlag).Count() }.DoAccess() is int trashcount && trashcount > 0)
                {
                    if (MessageBox.Show("ゴミ箱の中に画像があります。\n続行するとゴミ箱の中の画像は削除されます。\n続行しますか？", Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
                        return false;
                }
            }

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
                        cmd.where.format = "col_is_trash != 0 AND col_delete_flag = 0";
                        dbw.CommandList.Add(cmd);
                        if (!dbw.DoWrite())
                            return false;
                    }

                    this.usetrash = enable;

                    var c = UserSettings.Default;
                    c.UseTrash = enable;
                    if (enable)
                        c.TrashSortSelection = enum_trashtype.TrashDate.ToString();
                    c.Save();

                    ctx.Send(state =>
                    {
                        if (!enable)
                            ShowTrash(false);
                        InitializeTrash();
                    }, null);

                    return true;
                }
            };
            if (WaitWindow.DoWait(d) is bool ret && !ret)
            {
                MessageBox.Show("DB更新に失敗しました。", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        void SetLanguage(string name)
        {
            switch (name)
            {
                case "ja-JP":
                case "en-US":
                    I18n.ResourceService.Current.ChangeLanguage(name, true);
                    foreach (var o in new[] { datePickerCaptureDateFrom, datePickerCaptureDateTo })
                    {
                        var d = o.SelectedDate;
                        o.SelectedDate = o.SelectedDate == null ? (DateTime?)DateTime.Now : null;
                        o.SelectedDate = d;
                    }
                    ReloadWindow(ReloadWindowFlag.ResetCategoryDetermineWindow | ReloadWindowFlag.Refresh);
                    break;
            }
        }

        #endregion

        #region 見つからない撮影機種

        void NormalizeCameraModelInfo(IEnumerable<Models.IDataAreaInfoContent> content)
        {
            if (content == null)
                return;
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

        void normalizecameramodelinfo(IEnumerable<Models.IDataAreaInfoContent> content, CancellationToken ct)
        {
            string dir = AppSettings.Default.ImageFileDir;
            var r = new ImageUtils.ExifReader();
            var sb = new StringBuilder();
            string format_model_is_null = "UPDATE tbl_pictures_information SET col_camera_model = '{0}', col_capture_mode = {1} WHERE id = {2};" + Environment.NewLine;
            string format_model_is_not_null = "UPDATE tbl_pictures_information SET col_capture_mode = {0} WHERE id = {1};" + Environment.NewLine;
            foreach (var o in content)
            {
                if (ct.IsCancellationRequested)
                    break;

                var result = r.ReadModel(Path.Combine(dir, Path.GetFileName(o.ThumbnailPath)));
                if (result == null)
                    continue;
                o.CaptureMode = (int)result.capturemode;
                if (o.CameraModel == null)
                {
                    o.CameraModel = result.model;
                    sb.AppendFormat(format_model_is_null, result.model.Replace("'", "''"), result.capturemode, o.Id);
                }
                else {
                    sb.AppendFormat(format_model_is_not_null, result.capturemode, o.Id);
                }
            }

            if (sb.Length == 0)
                return;

            var dbw = new SimpleDBAccess.SimpleDBWriter();
            var cmd = dbw.NewCommand();
            cmd.kind = SimpleDBAccess.SimpleDBWriter.CommandKind.SqlUpdate;
            cmd.tablename = sb.ToString();
            dbw.CommandList.Add(cmd);
            dbw.DoWrite();
        }

        #endregion

        #region IPC

        static string ipcchannelname { get { return Assembly.GetEntryAssembly().GetName().Name; } }
        static string ipcclassname { get { return typeof(ipcclass).FullName; } }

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
            ChannelServices.RegisterChannel(channel, true);
            RemotingServices.Marshal(o, ipcclassname, typeof(ipcclass));
        }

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
                        if (new Models.LinqDBAccess { cbfunc = ctx => pid.Length > 0 ? ctx.GetTable<Models.VPatientsPictureStatus>().SingleOrDefault(t => t.Code == pid && !t.DeletFlag) : ctx.GetTable<Models.VPatientsPictureStatus>().SingleOrDefault(t => t.Code == null && !t.DeletFlag) }.DoAccess() is Models.VPatientsPictureStatus data)
                            ListAreaUser_DoOpenTabProc(data, true);
                        break;
                    case IpcTabInfoKind.date:
                        var s = info.value;
                        if (s.Length > 0)
                        {
                            DateTime d;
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
        void NormalizeExternalServiceMenu()
        {
            // 患者カルテタブ内の「連携」メニューを表示/非表示する
            if ((DataAreaTab.Template.FindName("PART_SelectedContentHost", DataAreaTab) is ContentPresenter pttabcontent)
                && (pttabcontent.ContentTemplate?.FindName("MenuItem_ExternalServices_DataAreaTab", pttabcontent) as MenuItem) is MenuItem mi)
                NormalizeExternalServiceMenu(mi);
        }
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
                list.Add("patient_regime=" + (ext.Regime ?? "01"));
            }
            url += string.Join("&", list);
            var psi = new ProcessStartInfo { FileName = url, UseShellExecute = true };
            Process.Start(psi);
        }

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

        void DeinitializePatientInfoFolderRegist()
        {
            _pifrc?.DisposeTimer();
            _pifrc = null;
        }

        void ButtonPatientInfoFolderRegist_Click(object sender, RoutedEventArgs e)
        {
            var sp = StackPanelPatientInfoFolderRegist;
            sp.Visibility = Visibility.Collapsed;
            MenuItem_PatientInfoBulkRegist_Click(_pifrc?.config, null);
            sp.Tag = null;
            _pifrc?.StartTimer(0.1);
        }

        void NotifyPatientInfoFolderRegistByCommandLineArgs(string[] args)
        {
            if (args.Skip(1).Contains("/notifypatientcsv"))
            {
                NotifyPatientInfoFolderRegist();
                _pifrc?.StopTimer();
            }
        }

        void NotifyPatientInfoFolderRegist()
        {
            var sp = StackPanelPatientInfoFolderRegist;
            if (sp.Tag != null)
                return;
            sp.ClearValue(VisibilityProperty);
            sp.Tag = new object();
        }

        #endregion
    }
}
