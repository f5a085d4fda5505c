/*
 * Handles the main window's lifetime and the events of its menus and navigation buttons, for a
 * viewer of pictures held in a patient and picture database. The constructor builds the list
 * areas, the trash, the external services and the folder registration, then restores the saved
 * window bounds, tab and menu check states; Window_Closing saves them back and stops the camera
 * and folder work. Many menu handlers collect the selected picture ids, open a modal dialog, and
 * on success call ReloadWindow with flags for the lists that dialog may have changed. Loaded
 * handlers recompute a menu item's enabled or visible state from the current selection and tab
 * each time the item loads. ThisFunc is a string-command callback handed to dialogs so they can
 * trigger reloads and drive the pictures window.
 */
using DORDARIO.DzIMAGE.DzImageViewer.CameraLink;
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;


namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public partial class MainWindow : Window
    {
        #region UserTab
        /// <summary>
        /// Collection view and sort state for the user list; the sort direction starts ascending.
        /// </summary>
        CollectionViewSource cvs_User = null;
        string _sd_user_prop = null;
        ListSortDirection sd_User_sd = ListSortDirection.Ascending;
        #endregion
        #region Calender
        /// <summary>
        /// Collection view and sort direction for the calendar list; the direction starts
        /// descending, unlike the user list.
        /// </summary>
        CollectionViewSource cvs_Calender = null;
        ListSortDirection sd_Calender = ListSortDirection.Descending;
        #endregion
        #region Trash
        #endregion
        bool markfilter_on = false;

        /// <summary>
        /// Sets up every list area and service first and restores saved state afterwards.
        /// RestoreWindowPosition sets WindowStartupLocation, which WPF only honours before the
        /// window is first shown, so it has to stay in the constructor.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            InitializeListArea_User();
            InitializeListArea_Calender();
            InitializeListArea_Search();
            InitializeTrash();
            InitializeFrameworkElementListboxItemAllowDrop();
            InitializeExternalServices();
            InitializePatientInfoFolderRegist();
            RestoreWindowPosition();
            RestoreListAreaSelectedTab();
            RestoreCameraModelIconState();
            RestoreCaptureModeIconState();
        }
        /// <summary>
        /// Saves the bounds and the selected tab, closes the pictures window, stops automatic
        /// camera operation and tears down folder registration. It never sets e.Cancel, so the
        /// close always goes ahead.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //ウィンドウの現在値の保存
            SaveWindowPosition();
            SaveListAreaSelectedTab();
            ClosePicturesWindow();
            CameraAutoStop();
            DeinitializePatientInfoFolderRegist();
        }

        /// <summary>
        /// String-command dispatcher passed as a callback to the backup, restore, data-folder-move
        /// and category-import dialogs. Unknown commands are ignored, and every path returns null.
        /// The casts assume each command gets the argument type it expects: "OpenPictureWindow"
        /// needs a boxed int, and "UpdateMark" and "RotateImage" dereference their casts, so a
        /// wrong argument type throws.
        /// </summary>
        object ThisFunc(string cmd, object arg)
        {
            switch (cmd)
            {
                case "RefreshListData":
                    ReloadWindow(ReloadWindowFlag.RefreshListData);
                    break;
                case "RefreshTabData":
                    ReloadWindow(ReloadWindowFlag.TabData);
                    break;

                case "HidePicturesWindow":
                    SetPicturesWindowVisible(false);
                    break;

                case "OpenPictureWindow":
                    DoPicture((int)arg);
                    break;

                case "UpdateMark":
                    VPicturesInformation vpi = arg as VPicturesInformation;
                    // The mark is written first and then mirrored into the pictures window, so
                    // both views show the same state.
                    UpdateMark(vpi.Id, vpi.IsMarked);
                    UpdatePicturesWindowMark(vpi.Id, vpi.IsMarked);
                    break;

                case "StopCameraAuto":
                    CameraAutoStop();
                    break;

                case "ClosePicturesWindow":
                    SetPicturesWindowVisible(false);
                    ClosePicturesWindow();
                    break;

                case "CloseAllTabs":
                    CloseAllTabs();
                    break;

                case "RotateImage":
                    {
                        PictureWindow.RotateImagesArgsClass args = arg as PictureWindow.RotateImagesArgsClass;
                        RotateImages(args.pic_ids, args.degree);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Runs after the first render so that tabs named on the command line open into a visible,
        /// populated window. GetCommandLineArgs includes the executable path as its first element.
        /// IPC is registered last, after the startup tabs have been opened.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            OpenTabsByCommandLineArgs(Environment.GetCommandLineArgs(), IpcOpenTabMode.startup);
            NotifyPatientInfoFolderRegistByCommandLineArgs(Environment.GetCommandLineArgs());
            RegisterIpc();
        }


        /// <summary>
        /// A saved rect of all zeros means nothing was stored, so the window takes 80% of the
        /// primary work area, centred. Otherwise the saved rect is fitted to the work area of the
        /// first screen whose working area contains its top-left corner, falling back to the
        /// primary screen.
        /// </summary>
        void RestoreWindowPosition()
        {
            UserSettings ss = UserSettings.Default;
            Rect rc = ss.WindowRect;
            if (!(rc.Left == 0 && rc.Top == 0 && rc.Width == 0 && rc.Height == 0))
            {
                //タスクバーを除いた領域に加工
                System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.PrimaryScreen;
                foreach (System.Windows.Forms.Screen scr0 in System.Windows.Forms.Screen.AllScreens)
                {
                    System.Drawing.Rectangle rc0 = scr0.WorkingArea;
                    Rect vr0 = new Rect(rc0.X, rc0.Y, rc0.Width, rc0.Height);
                    if (!vr0.Contains(rc.TopLeft))
                    {
                        continue;
                    }
                    scr = scr0;
                    break;
                }

                System.Drawing.Rectangle rc1 = scr.WorkingArea;
                Rect vr = new Rect(rc1.X, rc1.Y, rc1.Width, rc1.Height);
                //Width,Heightを小さくする
                //最大化をスキップしたいが擬似最大化状態を判別不能
                if (rc.Width > vr.Width)
                {
                    rc.Width = System.Math.Max(vr.Width * 0.8, MinWidth);
                    ss.WindowState = WindowState.Maximized;
                }
                if (rc.Height > vr.Height)
                {
                    rc.Height = System.Math.Max(vr.Height * 0.8, MinHeight);
                    ss.WindowState = WindowState.Maximized;

                }
                //画面外に出ないように矯正

                if (rc.Right > vr.Right)
                    rc.X -= (rc.Right - vr.Right);
                if (rc.Left < vr.Left)
                    rc.X += (vr.Left - rc.Left);
                if (rc.Bottom > vr.Bottom)
                    rc.Y -= (rc.Bottom - vr.Bottom);
                if (rc.Top < vr.Top)
                    rc.Y += (vr.Top - rc.Top);

                Left = rc.Left;
                Top = rc.Top;
                Width = rc.Width;
                Height = rc.Height;
                // Maximising is deferred to Loaded so that it is applied after the restored bounds
                // are set. The handler removes itself, so it runs only once.
                if (ss.WindowState == WindowState.Maximized) this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            }
            else
            {
                //プライマリの80%
                Rect vr = SystemParameters.WorkArea;
                Width = System.Math.Max(vr.Width * 0.8, MinWidth);
                Height = System.Math.Max(vr.Height * 0.8, MinHeight);
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(MainWindow_Loaded);
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Stores the current bounds and WindowState in the user settings and persists them at
        /// once; RestoreWindowPosition reads these values on the next start.
        /// </summary>
        void SaveWindowPosition()
        {
            UserSettings ss = UserSettings.Default;
            ss.WindowRect = new Rect(Left, Top, Width, Height);
            ss.WindowState = this.WindowState;
            ss.Save();
        }

        #region PopMenu

        /// <summary>
        /// Enabled only when a data-area list box exists, has a selection, and the trash tab is not
        /// active.
        /// </summary>
        private void MenuItem_Loaded_Image(object sender, RoutedEventArgs e)
        {
            ListBoxEx lbx = FindDataAreaListBox();
            (sender as MenuItem).IsEnabled = lbx != null && lbx.SelectedItems.Count > 0 && !IsTrashTabSelected();
        }
        /// <summary>
        /// Unlike the other image items, this one stays enabled in the trash tab, where its header
        /// switches to the trash-specific wording.
        /// </summary>
        private void MenuItem_Loaded_Image_FileDelete(object sender, RoutedEventArgs e)
        {
            ListBoxEx lbx = FindDataAreaListBox();
            (sender as MenuItem).IsEnabled = lbx != null && lbx.SelectedItems.Count > 0;
            (sender as MenuItem).Header = IsTrashTabSelected() ? TextResources.s001_c01_no1004 : TextResources.s001_c01_no1009; //ファイルを削除
        }
        private void MenuItem_Loaded_Image_FileRestore(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Uses the same selection query as the click handlers, so the item is enabled exactly when
        /// those handlers would find ids to work on.
        /// </summary>
        private void MenuItem_Loaded_Images(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).IsEnabled = GetSelectedPictureIds(true).Count() > 0 && !IsTrashTabSelected();
        }
        /// <summary>
        /// Needs the user tab to be active and a selected row that has a non-null Code.
        /// </summary>
        private void MenuItem_Loaded_PatientInfoEdit(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).IsEnabled = ListAreaTabItem_User.IsSelected && (ListAreaDataGrid_User.SelectedItem as VPatientsPictureStatus)?.Code != null;
        }
        private void MenuItem_Loaded_PatientInfoDelete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // A deletable patient must have no pictures. With nothing selected, ?.PicturesNum
            // yields null, null == 0 is false, and the item stays disabled.
            mi.IsEnabled = ListAreaTabItem_User.IsSelected && (ListAreaDataGrid_User.SelectedItem as VPatientsPictureStatus)?.PicturesNum == 0;
        }
        private void MenuItem_CameraAuto_Click(object sender, RoutedEventArgs e)
        {
            SwitchCamerAuto();
        }
        private void MenuItem_CameraCom_Click(object sender, RoutedEventArgs e)
        {
            OpenCameraComWindow();
            return;
        }

        /// <summary>
        /// Outside the trash tab, the second argument asks for a move to the trash when the trash
        /// is in use; in the trash tab the third argument flags removal from the trash itself. The
        /// reload scope differs to match: only the trash tab, or all lists plus the pictures
        /// window.
        /// </summary>
        private void MenuItem_FileDelete_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            bool r = FileDeleteWindow.DoDelete(pic_ids, usetrash && !IsTrashTabSelected(), IsTrashTabSelected());
            if (r)
            {
                if (IsTrashTabSelected())
                {
                    //ゴミ箱タブ
                    ReloadWindow(ReloadWindowFlag.TrashTab);
                }
                else
                {
                    ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.TabData);
                    UpdatePicturesWindow();
                }
            }
        }
        private void MenuItem_FileRestore_Click(object sender, RoutedEventArgs e)
        {
            RestoreTrashPictures();
        }
        private void MenuItem_PictureOutput_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            PictureOutputExWindow.DoOutput(pic_ids);
        }
        private void MenuItem_PictureAndCsvOutput_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            PictureOutputExWindow.DoOutput(pic_ids);
        }
        private void MenuItem_PictureAndCsvOutput2_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            PictureOutputExWindow.DoOutput(pic_ids);
        }
        //「属性項目データ内容拡張出力」の追加
        private void MenuItem_PictureOutputEx_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            PictureOutputExWindow.DoOutput(pic_ids);
        }

        /// <summary>
        /// Lists are reloaded only when the import reports a positive result.
        /// </summary>
        private void MenuItem_PictureImport_Click(object sender, RoutedEventArgs e)
        {
            int r = PictureImportWindow.DoImport();
            if (r > 0)
            {
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.TabData);
            }
        }
        /// <summary>
        /// Automatic camera operation is stopped before the time-adjust dialog opens.
        /// </summary>
        private void MenuItem_TimeSync_Click(object sender, RoutedEventArgs e)
        {
            CameraAutoStop();
            CameraTimeAdjustWindow.DoTimeAdjust(true);
        }
        private void MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_CategoryDetermine_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            bool r = CategoryDetermineWindow.DoDetermine(pic_ids);
            if (r)
            {
                ReloadWindow(ReloadWindowFlag.TabData);
            }
        }
        /// <summary>
        /// The user and calendar lists, plus the pictures window, are refreshed after a successful
        /// assignment; the tab data is not reloaded here.
        /// </summary>
        private void MenuItem_PatientAssign_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            string patient_code = PatientAssignWindow.DoAssign(pic_ids, sender as string/*from omnidoc menu*/);
            if (patient_code != null)
            {
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList);
                UpdatePicturesWindow();
            }
        }
        private void MenuItem_PatientInfoAdd_Click(object sender, RoutedEventArgs e)
        {
            string code = PatientInfoEditWindow.DoEdit(null);
            if (code != null)
            {
                ReloadWindow(ReloadWindowFlag.UserList);
            }
        }
        /// <summary>
        /// Assumes the context menu only allows this when a row with a Code is selected, as
        /// MenuItem_Loaded_PatientInfoEdit enforces; otherwise vpps would be null here.
        /// </summary>
        private void MenuItem_PatientInfoEdit_Click(object sender, RoutedEventArgs e)
        {
            VPatientsPictureStatus vpps = ListAreaDataGrid_User.SelectedItem as VPatientsPictureStatus;
            string code = PatientInfoEditWindow.DoEdit(vpps.Code);
            if (code != null)
            {
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList);
                UpdatePicturesWindow();
            }
        }
        private void MenuItem_PatientInfoDelete_Click(object sender, RoutedEventArgs e)
        {
            VPatientsPictureStatus vpps = ListAreaDataGrid_User.SelectedItem as VPatientsPictureStatus;
            bool f = PatientDeleteWindow.DoDelete(vpps.Code);
            if (f)
            {
                // Deleting a patient also reloads the user/calendar sub-list, on top of the two
                // main lists.
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList | ReloadWindowFlag.UserCalenderSubList);
            }
        }
        private void MenuItem_PictureInfoEdit_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            bool r = PictureInfoEditWindow.DoEdit(pic_ids);
            if (r)
            {
                ReloadWindow(ReloadWindowFlag.TabData);
            }
        }
        /// <summary>
        /// The sender doubles as an optional folder-registration config, so this can be called
        /// directly with a config object as well as from a menu click.
        /// </summary>
        private void MenuItem_PatientInfoBulkRegist_Click(object sender, RoutedEventArgs e)
        {
            var config = sender as AppSettings.PatientInfoFolderRegistConfigClass;
            int r = PatientInfoBulkRegistWindow.DoRegist(config);
            if (r > 0)
            {
                ReloadWindow(ReloadWindowFlag.UserList | ReloadWindowFlag.CalenderList);
                UpdatePicturesWindow();
            }
        }

        /// <summary>
        /// Queries the ids of every picture whose OrientationOrg is null or differs from
        /// Orientation, and enables the item when any of them is selected. Example: selected {3,5}
        /// and query result {5,9} intersect in {5}, so the item is enabled. The query runs every
        /// time the item loads.
        /// </summary>
        private void MenuItem_Loaded_RotateOriginal(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            LinqDBAccess da = new LinqDBAccess();
            da.cbfunc = dc => new List<int>((from c in dc.GetTable<PicturesInformation>() where c.OrientationOrg == null || c.OrientationOrg != c.Orientation select c.Id));
            List<int> update_ids = da.DoAccess() as List<int>;
            (sender as MenuItem).IsEnabled = update_ids != null && update_ids.Intersect(pic_ids).Count() > 0;
        }
        private void MenuItem_Rotate_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            // The rotation angle comes from the menu item's Tag string; a Tag that is not an
            // integer makes int.Parse throw.
            RotateImages(pic_ids, int.Parse((sender as MenuItem).Tag as string));
        }
        private void MenuItem_PictureView_Click(object sender, RoutedEventArgs e)
        {
            DoPicture(GetSelectedPictureIds(true));
        }
        private void MenuItem_PicturesView_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            AppendPicturesToPicturesWindow(pic_ids);
        }
        private void MenuItem_Trash_Click(object sender, RoutedEventArgs e)
        {
            ToggleTrash();
        }
        /// <summary>
        /// The check mark is flipped by hand and then saved to the user settings immediately.
        /// </summary>
        private void MenuItem_CameraModelIcon_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            mi.IsChecked = !mi.IsChecked;
            SaveCameraModelIconState();
        }
        void SaveCameraModelIconState()
        {
            UserSettings us = UserSettings.Default;
            us.ShowCameraModelIcon = MenuItem_CameraModelIcon.IsChecked;
            us.Save();
        }
        /// <summary>
        /// The item's check state comes from the user settings, and the item is hidden unless the
        /// product short name equals the single literal tested.
        /// </summary>
        void RestoreCameraModelIconState()
        {
            MenuItem_CameraModelIcon.IsChecked = UserSettings.Default.ShowCameraModelIcon;
            if (AppSettings.Default.ProductShortName != "DzIMAGEViewerC") MenuItem_CameraModelIcon.Visibility = Visibility.Collapsed;
        }
        private void MenuItem_CaptureModeIcon_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            mi.IsChecked = !mi.IsChecked;
            SaveCaptureModeIconState();
        }
        void SaveCaptureModeIconState()
        {
            UserSettings us = UserSettings.Default;
            us.ShowCaptureModeIcon = MenuItem_CaptureModeIcon.IsChecked;
            us.Save();
        }
        void RestoreCaptureModeIconState()
        {
            MenuItem_CaptureModeIcon.IsChecked = UserSettings.Default.ShowCaptureModeIcon;
        }
        private void MenuItem_Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow.DoSettings();//設定
        }
        private void MenuItem_Backup_Click(object sender, RoutedEventArgs e)
        {
            // Backup, restore, data-folder move and category import get ThisFunc as a callback, so
            // they can request reloads or close the pictures window while they run.
            BackupWindow.DoBackup((cmd, arg) => { return ThisFunc(cmd, arg); });//バックアップ
        }
        private void MenuItem_Restore_Click(object sender, RoutedEventArgs e)
        {
            RestoreWindow.DoRestore((cmd, arg) => { return ThisFunc(cmd, arg); });//リストア
        }
        private void MenuItem_DataFolderCleanup_Click(object sender, RoutedEventArgs e)
        {
            DataFolderCleanUpWindow.DoCleanUp();//データフォルダ整理
        }
        private void MenuItem_DataFolderMove_Click(object sender, RoutedEventArgs e)
        {
            DataFolderMoveWindow.DoMove((cmd, arg) => ThisFunc(cmd, arg));//データフォルダ移動
        }
        private void MenuItem_TrashSetting_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds "True" or "False"; bool.Parse throws on any other text.
            SetUseTrash(bool.Parse((sender as MenuItem).Tag as string));
        }
        private void MenuItem_CategoryMasterImport_Click(object sender, RoutedEventArgs e)
        {
            CategoryMasterImportWindow.DoImport((cmd, arg) => ThisFunc(cmd, arg));
        }
        private void MenuItem_Help_Click(object sender, RoutedEventArgs e)
        {
            // Builds a file URL from the directory of the running assembly plus the localized help
            // file name, then shows it with no parent control.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string url = "file://" + dir + @"/" + TextResources.s099_c01_no0001;
            System.Windows.Forms.Help.ShowHelp(null, url);
        }
        private void MenuItem_VersionInfo_Click(object sender, RoutedEventArgs e)
        {
            new VersionInfoWindow().ShowDialog();
        }
        private void MenuItem_Language_Click(object sender, RoutedEventArgs e)
        {
            SetLanguage((sender as MenuItem).Tag as string);
        }
        /// <summary>
        /// Hidden by default and shown only when at least one external service is installed.
        /// </summary>
        private void MenuItem_ExternalServicesSetting_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Visibility = Visibility.Collapsed;
            if (ExternalServices.ExternalServicesSettings.InstalledServices.Count() > 0)
                (sender as MenuItem).Visibility = Visibility.Visible;
        }
        private void MenuItem_ExternalServicesSetting_Click(object sender, RoutedEventArgs e)
        {
            ExternalServicesSettingWindow.DoSetting();
            // Called without a menu argument after the settings dialog, so the external-service
            // menu matches the new settings.
            NormalizeExternalServiceMenu();
        }
        private void MenuItem_ExternalServices_Loaded(object sender, RoutedEventArgs e)
        {
            NormalizeExternalServiceMenu(sender as MenuItem);
        }
        /// <summary>
        /// Handles only the one Tag value tested and returns at once for any other. If the data
        /// context is neither type, or AddData is not a string and no patient row is present, a
        /// null code is passed on.
        /// </summary>
        private void MenuItem_ExternalServiceItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string type = mi.Tag as string;
            if (type != "Omnidoc") return;

            object o = mi.DataContext; //datagrid_item_data or listboxitem_data
            string code = (o as DataAreaInfo)?.AddData as string ?? (o as VPatientsPictureStatus)?.Code; //CodeがAddDataに入っていれば優先
            InvokeOmnidoc(code);
        }
        /// <summary>
        /// Checks the item whose Tag index equals the current date format index.
        /// </summary>
        private void MenuItem_DateFormatItem_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            int index = Convert.ToInt32(mi.Tag);
            mi.IsChecked = (index == DateFormatResouces.Index);
        }
        private void MenuItem_DateFormatItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            int index = Convert.ToInt32(mi.Tag);
            // Nothing happens when the same format is picked again. Otherwise, re-applying the
            // current culture through SetLanguage refreshes the displayed dates.
            if (index != DateFormatResouces.Index)
            {
                DateFormatResouces.Index = index;
                SetLanguage(TextResources.Culture.Name);
            }
        }
        private void MenuItem_PicturePrint_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // Shown only when both selection queries, with false and with true, return exactly one
            // id, and the trash tab is not active.
            bool b = GetSelectedPictureIds(false).Count() == 1 && GetSelectedPictureIds(true).Count() == 1 && !IsTrashTabSelected();
            mi.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
        }
        private void MenuItem_PicturePrint_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(false);
            if (pic_ids.Count() > 0) DoPicturePrint(pic_ids);
        }
        /// <summary>
        /// The full SQL statement goes in the command's tablename field with the SqlUpdate kind.
        /// With no WHERE clause it clears the camera model on every picture row. No list is
        /// reloaded afterwards.
        /// </summary>
        private void MenuItem_ClearCameraModel_Click(object sender, RoutedEventArgs e)
        {
            SimpleDBWriter wr = new SimpleDBWriter();
            SimpleDBWriter.Command cmd = wr.NewCommand();
            cmd.kind = SimpleDBWriter.CommandKind.SqlUpdate;
            cmd.tablename = "UPDATE tbl_pictures_information SET col_camera_model = NULL";
            wr.CommandList.Add(cmd);
            wr.DoWrite();
        }
        /// <summary>
        /// Same pattern as the camera-model clear, but it nulls the capture mode on every picture
        /// row.
        /// </summary>
        private void MenuItem_ClearCaptureMode_Click(object sender, RoutedEventArgs e)
        {
            SimpleDBWriter wr = new SimpleDBWriter();
            SimpleDBWriter.Command cmd = wr.NewCommand();
            cmd.kind = SimpleDBWriter.CommandKind.SqlUpdate;
            cmd.tablename = "UPDATE tbl_pictures_information SET col_capture_mode = NULL";
            wr.CommandList.Add(cmd);
            wr.DoWrite();
        }
        /// <summary>
        /// Finds System.Configuration by reflection, opens the per-user roaming-and-local
        /// configuration to get its file path, and overwrites that file with empty text. It then
        /// throws, so the handler never returns normally.
        /// </summary>
        private void MenuItem_DestroyUserConfig_Click(object sender, RoutedEventArgs e)
        {
            Assembly assm = AppDomain.CurrentDomain.GetAssemblies().Where(o => o.GetName().Name == "System.Configuration").FirstOrDefault();
            Type cm_type = assm.GetType("System.Configuration.ConfigurationManager");
            Type cul_type = assm.GetType("System.Configuration.ConfigurationUserLevel");
            MethodInfo m = cm_type.GetMethod("OpenExeConfiguration", new Type[] { cul_type });
            object tmp = Enum.Parse(cul_type, "PerUserRoamingAndLocal");
            object a = m.Invoke(null, new object[] { tmp }); // type:Configuration
            string user_settings_path = a.GetType().GetProperty("FilePath").GetValue(a) as string;
            File.WriteAllText(user_settings_path, ""); //user config file reset
            throw new Exception();
        }
        private void NaviButtonCameraComAuto_Click(object sender, RoutedEventArgs e)
        {
            SwitchCamerAuto();
        }
        private void NaviButtonCameraCom_Click(object sender, RoutedEventArgs e)
        {
            OpenCameraComWindow();
        }
        private void NaviButtonPictureOutput_Click(object sender, RoutedEventArgs e)
        {
            List<int> pic_ids = GetSelectedPictureIds(true);
            if (pic_ids.Count() == 0) return;

            PictureOutputExWindow.DoOutput(pic_ids);
        }
        /// <summary>
        /// The mark filter state lives in the button's Tag as a "True"/"False" string. A null Tag
        /// converts to false, so the first click turns the filter on, and the new state is written
        /// back before the filter is applied.
        /// </summary>
        private void NaviButtonMark_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            bool onoff = !Convert.ToBoolean(btn.Tag);
            btn.Tag = onoff.ToString();
            DataAreaSetMarkFilter(onoff);
        }
        private void NaviButtonPictures_Click(object sender, RoutedEventArgs e)
        {
            TogglePicturesWindowVisible();
        }
        private void NaviButtonTrash_Click(object sender, RoutedEventArgs e)
        {
            ToggleTrash();
        }
        #endregion
    }
}
