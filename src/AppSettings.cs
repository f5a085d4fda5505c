/*
 * Strongly typed settings on ApplicationSettingsBase. ImageFileDir is the only user-scoped,
 * writable value; the rest are application-scoped and read-only. Path-like values expand
 * environment variables each time they are read. The database file path is parsed out of the
 * connection string rather than stored. The list and object settings are XML-serialized; the list
 * is handed out as a copy, and the object is returned as null when its folder is not set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// アプリケーション設定 (App.config の applicationSettings)。ImageFileDir のみユーザー設定。
    /// </summary>
    public sealed class AppSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from background work, such as
        /// DataFolderMoveWindow's move, are serialized.
        /// </summary>
        public static AppSettings Default { get; } = (AppSettings)Synchronized(new AppSettings());

        // 画像フォルダ (データフォルダ移動で変更・保存される)
        [UserScopedSetting]
        [DefaultSettingValue(@"%LOCALAPPDATA%\DORDARIO\DzImageViewer\Images")]
        public string ImageFileDir
        {
            // Expansion happens only on read. A value saved through the setter is stored exactly
            // as given, so an absolute path set by the folder move stays absolute.
            get { return Environment.ExpandEnvironmentVariables((string)this["ImageFileDir"]); }
            set { this["ImageFileDir"] = value; }
        }

        /// <summary>
        /// Used as the prefix of backup folder names in BackupWindow.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("DzImageViewer")]
        public string ProductName { get { return (string)this["ProductName"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("DzIMAGEViewer")]
        public string ProductShortName { get { return (string)this["ProductShortName"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("System.Data.SQLite")]
        public string ProviderName { get { return (string)this["ProviderName"]; } }

        /// <summary>
        /// Expanded before use, so DatabaseFile and the SQLite provider both see a concrete path.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(@"Data Source=%LOCALAPPDATA%\DORDARIO\DzImageViewer\DzImageViewer.db")]
        public string ConnectionString { get { return Environment.ExpandEnvironmentVariables((string)this["ConnectionString"]); } }

        // データベースファイル (ConnectionString の Data Source)
        public string DatabaseFile { get { return new SQLiteConnectionStringBuilder(ConnectionString).DataSource; } }

        // インストールされている外部サービス ("_debug" を書くとデバッグ)。読むたびに新しいリスト
        [ApplicationScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<ArrayOfString><string>Omnidoc</string></ArrayOfString>")]
        public List<string> ExternalServices
        {
            // The copy means callers can add or remove entries without changing the cached setting
            // value.
            get { return new List<string>((List<string>)this["ExternalServices"]); }
        }

        // 患者情報フォルダ登録 (Folder が空なら機能オフ)
        [ApplicationScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public PatientInfoFolderRegistConfigClass PatientInfoFolderRegistConfig
        {
            // Returns null both when the setting is absent and when Folder is null or empty, so
            // callers need only a null check to know the feature is off.
            get { var c = this["PatientInfoFolderRegistConfig"] as PatientInfoFolderRegistConfigClass; return string.IsNullOrEmpty(c?.Folder) ? null : c; }
        }

        /// <summary>
        /// Fields are public so the XML serializer can fill them from App.config.
        /// </summary>
        public class PatientInfoFolderRegistConfigClass
        {
            public string Folder;       // *.csv を監視するフォルダ
            public string Format;       // 外部サービス名 (空は標準形式)
            public string PreProc;      // CSV ごとの前処理プログラム
            public string PostProc;     // CSV ごとの後処理プログラム
            /// <summary>
            /// When the setting omits Interval, the value stays at 10.
            /// </summary>
            public double Interval = 10; // 監視間隔 (秒)
        }
    }
}
