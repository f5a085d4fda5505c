/*
 * Reads the installed external-service names once from application settings and pulls out a
 * "_debug" entry as the IsDebug flag. It also reads and writes the user's enabled services in user
 * settings. Reading EnabledServices filters the stored list against InstalledServices, so unknown
 * names are never returned. Assigning it saves the given list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORDARIO.DzIMAGE.DzImageViewer.ExternalServices
{
    /// <summary>
    /// ExternalService の設定に関する操作クラス
    /// </summary>
    public static class ExternalServicesSettings
    {
        /// <summary>
        /// このソフトウェアにインストールされている
        /// すべてのExternalServiceの名前のリスト。
        /// </summary>
        public static List<string> InstalledServices { get; }

        /// <summary>
        /// 有効化されている (ユーザーが有効にした) サービスの一覧。
        /// </summary>
        public static List<string> EnabledServices
        {
            get
            {
                // A missing setting counts as no enabled services, so the getter never returns
                // null.
                var list = UserSettings.Default.ExternalServicesEnabled ?? new List<string>();
                // Keeps the stored order: stored [A, X] with installed [A, B] returns [A].
                return list.FindAll(o => InstalledServices.Contains(o));
            }
            set
            {
                var settings = UserSettings.Default;
                settings.ExternalServicesEnabled = value;
                settings.Save();
            }
        }

        /// <summary>
        /// 設定ファイルに _debug と書くとこの値がtrueになる。
        /// 呼び出し側はこのフラグを確認してテストコードを呼ぶかどうか決められる。
        /// </summary>
        public static bool IsDebug { get; }

        // staticコンストラクタで初期化。
        static ExternalServicesSettings()
        {
            var list = AppSettings.Default.ExternalServices;
            // Remove takes out only the first "_debug" entry and returns whether it found one, so
            // the flag is true only when the marker is listed.
            IsDebug = list.Remove("_debug");
            InstalledServices = list;
        }
    }
}
