#pragma warning disable 1591

namespace DORDARIO.DzIMAGE.DzImageViewer {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((DORDARIO.DzIMAGE.DzImageViewer.MainWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            ((DORDARIO.DzIMAGE.DzImageViewer.MainWindow)(target)).ContentRendered += new System.EventHandler(this.Window_ContentRendered);
            return;
            case 2:
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.DeleteCmdCanExecute);
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.DeleteCmdExecuted);
            return;
            case 58:
            
            #line 212 "..\..\MainWindow.xaml"
            this.FrameworkElementListboxItemAllowDrop = ((System.Windows.FrameworkElement)(target));
            
            #line default
            #line hidden
            return;
            case 59:
            
            #line 235 "..\..\MainWindow.xaml"
            this.menu = ((System.Windows.Controls.Menu)(target));
            
            #line default
            #line hidden
            return;
            case 60:
            
            #line 240 "..\..\MainWindow.xaml"
            this.MenuItem_CameraModelIcon = ((System.Windows.Controls.MenuItem)(target));
            
            #line default
            #line hidden
            return;
            case 61:
            
            #line 252 "..\..\MainWindow.xaml"
            this.MenuItem_CaptureModeIcon = ((System.Windows.Controls.MenuItem)(target));
            
            #line default
            #line hidden
            return;
            case 62:
            
            #line 264 "..\..\MainWindow.xaml"
            this.MenuItem_ExternalServicesSetting = ((System.Windows.Controls.MenuItem)(target));
            
            #line default
            #line hidden
            return;
            case 63:
            
            #line 273 "..\..\MainWindow.xaml"
            this.MenuItem_Language = ((System.Windows.Controls.MenuItem)(target));
            
            #line default
            #line hidden
            return;
            case 64:
            
            #line 274 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuItem_ClearCameraModel_Click);
            
            #line default
            #line hidden
            return;
            case 65:
            
            #line 275 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuItem_ClearCaptureMode_Click);
            
            #line default
            #line hidden
            return;
            case 66:
            
            #line 277 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuItem_DestroyUserConfig_Click);
            
            #line default
            #line hidden
            return;
            case 67:
            this.NaviButtonCameraComAuto = ((System.Windows.Controls.Button)(target));
            
            #line 344 "..\..\MainWindow.xaml"
            this.NaviButtonCameraComAuto.Click += new System.Windows.RoutedEventHandler(this.NaviButtonCameraComAuto_Click);
            
            #line default
            #line hidden
            return;
            case 68:
            this.button_retrive = ((System.Windows.Controls.Button)(target));
            
            #line 358 "..\..\MainWindow.xaml"
            this.button_retrive.Click += new System.Windows.RoutedEventHandler(this.button_retrive_Click);
            
            #line default
            #line hidden
            return;
            case 69:
            this.NaviButtonCameraCom = ((System.Windows.Controls.Button)(target));
            
            #line 367 "..\..\MainWindow.xaml"
            this.NaviButtonCameraCom.Click += new System.Windows.RoutedEventHandler(this.NaviButtonCameraCom_Click);
            
            #line default
            #line hidden
            return;
            case 70:
            this.NaviButtonPictureOutput = ((System.Windows.Controls.Button)(target));
            
            #line 379 "..\..\MainWindow.xaml"
            this.NaviButtonPictureOutput.Click += new System.Windows.RoutedEventHandler(this.NaviButtonPictureOutput_Click);
            
            #line default
            #line hidden
            return;
            case 71:
            this.NaviButtonPictures = ((System.Windows.Controls.Button)(target));
            
            #line 391 "..\..\MainWindow.xaml"
            this.NaviButtonPictures.Click += new System.Windows.RoutedEventHandler(this.NaviButtonPictures_Click);
            
            #line default
            #line hidden
            return;
            case 72:
            this.NaviButtonTrash = ((System.Windows.Controls.Button)(target));
            
            #line 403 "..\..\MainWindow.xaml"
            this.NaviButtonTrash.Click += new System.Windows.RoutedEventHandler(this.NaviButtonTrash_Click);
            
            #line default
            #line hidden
            return;
            case 73:
            this.slider_minus = ((System.Windows.Controls.Primitives.RepeatButton)(target));
            
            #line 414 "..\..\MainWindow.xaml"
            this.slider_minus.Click += new System.Windows.RoutedEventHandler(this.slider_minus_Click);
            
            #line default
            #line hidden
            return;
            case 74:
            this.slider_zoom = ((System.Windows.Controls.Slider)(target));
            return;
            case 75:
            this.slider_plus = ((System.Windows.Controls.Primitives.RepeatButton)(target));
            
            #line 434 "..\..\MainWindow.xaml"
            this.slider_plus.Click += new System.Windows.RoutedEventHandler(this.slider_plus_Click);
            
            #line default
            #line hidden
            return;
            case 76:
            this.ListAreaTab = ((System.Windows.Controls.TabControl)(target));
            return;
            case 77:
            this.ListAreaTabItem_User = ((System.Windows.Controls.TabItem)(target));
            return;
            case 78:
            this.textBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 79:
            this.textBoxNameFilter = ((System.Windows.Controls.TextBox)(target));
            return;
            case 80:
            this.buttonNameFilter = ((System.Windows.Controls.Button)(target));
            
            #line 505 "..\..\MainWindow.xaml"
            this.buttonNameFilter.Click += new System.Windows.RoutedEventHandler(this.buttonNameFilter_Click);
            
            #line default
            #line hidden
            return;
            case 81:
            this.ListAreaDataGrid_User = ((System.Windows.Controls.DataGrid)(target));
            
            #line 514 "..\..\MainWindow.xaml"
            this.ListAreaDataGrid_User.Sorting += new System.Windows.Controls.DataGridSortingEventHandler(this.ListAreaDataGrid_User_Sorting);
            
            #line default
            #line hidden
            return;
            case 83:
            this.ListAreaTabItem_Calender = ((System.Windows.Controls.TabItem)(target));
            return;
            case 84:
            this.ListAreaDataGrid_Calender = ((System.Windows.Controls.DataGrid)(target));
            
            #line 601 "..\..\MainWindow.xaml"
            this.ListAreaDataGrid_Calender.Sorting += new System.Windows.Controls.DataGridSortingEventHandler(this.ListAreaGataGridCalender_Sorting);
            
            #line default
            #line hidden
            return;
            case 86:
            this.ListAreaTabItem_Search = ((System.Windows.Controls.TabItem)(target));
            return;
            case 87:
            this.gridSearch = ((System.Windows.Controls.Grid)(target));
            return;
            case 88:
            this.textBoxCategory = ((System.Windows.Controls.TextBox)(target));
            return;
            case 89:
            this.textBoxPatientName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 90:
            this.textBoxPatientCode = ((System.Windows.Controls.TextBox)(target));
            return;
            case 91:
            this.textBoxAgeFrom = ((System.Windows.Controls.TextBox)(target));
            
            #line 845 "..\..\MainWindow.xaml"
            this.textBoxAgeFrom.TargetUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.Age_TargetUpdated);
            
            #line default
            #line hidden
            return;
            case 92:
            this.textBoxAgeTo = ((System.Windows.Controls.TextBox)(target));
            
            #line 865 "..\..\MainWindow.xaml"
            this.textBoxAgeTo.TargetUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.Age_TargetUpdated);
            
            #line default
            #line hidden
            return;
            case 93:
            this.radioButtonGenderUnset = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 94:
            this.radioButtonGenderMale = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 95:
            this.radioButtonGenderFemale = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 96:
            this.textBoxPartsName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 97:
            this.datePickerCaptureDateFrom = ((System.Windows.Controls.DatePicker)(target));
            
            #line 939 "..\..\MainWindow.xaml"
            this.datePickerCaptureDateFrom.SourceUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.CaptureDate_SourceUpdated);
            
            #line default
            #line hidden
            return;
            case 98:
            this.datePickerCaptureDateTo = ((System.Windows.Controls.DatePicker)(target));
            
            #line 954 "..\..\MainWindow.xaml"
            this.datePickerCaptureDateTo.SourceUpdated += new System.EventHandler<System.Windows.Data.DataTransferEventArgs>(this.CaptureDate_SourceUpdated);
            
            #line default
            #line hidden
            return;
            case 99:
            this.buttonClearCondition = ((System.Windows.Controls.Button)(target));
            
            #line 965 "..\..\MainWindow.xaml"
            this.buttonClearCondition.Click += new System.Windows.RoutedEventHandler(this.buttonClearCondition_Click);
            
            #line default
            #line hidden
            return;
            case 100:
            this.buttonSearch = ((System.Windows.Controls.Button)(target));
            
            #line 985 "..\..\MainWindow.xaml"
            this.buttonSearch.Click += new System.Windows.RoutedEventHandler(this.buttonSearch_Click);
            
            #line default
            #line hidden
            return;
            case 101:
            this.DataAreaTab = ((System.Windows.Controls.TabControl)(target));
            
            #line 998 "..\..\MainWindow.xaml"
            this.DataAreaTab.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DataAreaTab_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 102:
            this.StackPanelIpcInfo = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 103:
            this.TextBlockIpcInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 104:
            
            #line 1201 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonOpenIpcTabs_Click);
            
            #line default
            #line hidden
            return;
            case 105:
            
            #line 1202 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonClearIpcTabInfos_Click);
            
            #line default
            #line hidden
            return;
            case 106:
            this.StackPanelPatientInfoFolderRegist = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 107:
            
            #line 1232 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonPatientInfoFolderRegist_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
