/*
 * Per-user settings persisted to user.config through ApplicationSettingsBase. Each property reads
 * and writes the indexer with a key that must equal the property name. Its DefaultSettingValue
 * string is converted to the property type when no stored value exists. Default is one shared
 * instance wrapped by Synchronized, and changes persist only when Save is called, as
 * SettingsWindow does.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// ユーザー設定 (user.config)
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// All code shares this instance, so a value set anywhere is seen everywhere, even before
        /// saving.
        /// </summary>
        public static UserSettings Default { get; } = (UserSettings)Synchronized(new UserSettings());

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseTrash { get { return (bool)this["UseTrash"]; } set { this["UseTrash"] = value; } }

        [UserScopedSetting, DefaultSettingValue("TrashDate")]
        public string TrashSortSelection { get { return (string)this["TrashSortSelection"]; } set { this["TrashSortSelection"] = value; } }

        /// <summary>
        /// "0,0,0,0" converts to a Rect at 0,0 with zero width and height.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0,0,0,0")]
        public Rect WindowRect { get { return (Rect)this["WindowRect"]; } set { this["WindowRect"] = value; } }

        // WindowState は int で保存する (WPF の型の設定は WPF のない環境で設定全体を読めなくする)
        public WindowState WindowState { get { return (WindowState)WindowStateValue; } set { WindowStateValue = (int)value; } }

        /// <summary>
        /// The WindowState property above has no setting attribute and is stored only through this
        /// int. The default 0 maps to WindowState.Normal.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int WindowStateValue { get { return (int)this["WindowStateValue"]; } set { this["WindowStateValue"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowCameraModelIcon { get { return (bool)this["ShowCameraModelIcon"]; } set { this["ShowCameraModelIcon"] = value; } }

        /// <summary>
        /// Capture mode icons are on by default, while camera model icons are off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowCaptureModeIcon { get { return (bool)this["ShowCaptureModeIcon"]; } set { this["ShowCaptureModeIcon"] = value; } }

        /// <summary>
        /// Has no default value attribute, and the list is stored as XML rather than as a single
        /// string.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<string> ExternalServicesEnabled { get { return (List<string>)this["ExternalServicesEnabled"]; } set { this["ExternalServicesEnabled"] = value; } }

        // 表示言語 ("ja-JP" / "en-US"、空は OS の言語)
        [UserScopedSetting, DefaultSettingValue("")]
        public string Language { get { return (string)this["Language"]; } set { this["Language"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DateFormatIndex { get { return (int)this["DateFormatIndex"]; } set { this["DateFormatIndex"] = value; } }

        // 一覧エリアで選択していたタブ
        [UserScopedSetting, DefaultSettingValue("0")]
        public int ListAreaSelectedTab { get { return (int)this["ListAreaSelectedTab"]; } set { this["ListAreaSelectedTab"] = value; } }

        // カメラのメモリとして扱うフォルダ (stubs/CameraLink.cs、空はカメラなし)
        [UserScopedSetting, DefaultSettingValue("")]
        public string CameraFolder { get { return (string)this["CameraFolder"]; } set { this["CameraFolder"] = value; } }

        #region 画像出力 (PictureOutputExWindow がリフレクションで読み書き)
        /// <summary>
        /// PictureOutputExWindow finds these names by reflection, so renaming one breaks that
        /// window without a compile error.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PictureOutputExOutputPath { get { return (string)this["PictureOutputExOutputPath"]; } set { this["PictureOutputExOutputPath"] = value; } }

        /// <summary>
        /// Default file name pattern; the tokens between percent signs are left for the code that
        /// reads this setting to expand.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("%pid%_%YYYY%%MM%%DD%%hh%%mm%%ss%")]
        public string PictureOutputExFileNameFormatString { get { return (string)this["PictureOutputExFileNameFormatString"]; } set { this["PictureOutputExFileNameFormatString"] = value; } }

        /// <summary>
        /// Creating the output folder is on by default. The patient folder, CSV, anonymizing,
        /// private Exif removal and DICOM options below all default to off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PictureOutputExCreateOutputFolder { get { return (bool)this["PictureOutputExCreateOutputFolder"]; } set { this["PictureOutputExCreateOutputFolder"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExCreatePatientFolder { get { return (bool)this["PictureOutputExCreatePatientFolder"]; } set { this["PictureOutputExCreatePatientFolder"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExOutputWholeCSV { get { return (bool)this["PictureOutputExOutputWholeCSV"]; } set { this["PictureOutputExOutputWholeCSV"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExOutputEachCSV { get { return (bool)this["PictureOutputExOutputEachCSV"]; } set { this["PictureOutputExOutputEachCSV"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExAnonymizePatient { get { return (bool)this["PictureOutputExAnonymizePatient"]; } set { this["PictureOutputExAnonymizePatient"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExRemovePrivateExifData { get { return (bool)this["PictureOutputExRemovePrivateExifData"]; } set { this["PictureOutputExRemovePrivateExifData"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PictureOutputExOutputDicom { get { return (bool)this["PictureOutputExOutputDicom"]; } set { this["PictureOutputExOutputDicom"] = value; } }

        /// <summary>
        /// Empty by default, like the output path.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PictureOutputExDicomSpecificCharacterSet { get { return (string)this["PictureOutputExDicomSpecificCharacterSet"]; } set { this["PictureOutputExDicomSpecificCharacterSet"] = value; } }
        #endregion
    }
}
