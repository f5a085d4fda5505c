/*
 * Startup handler that gives each user a single running instance, loads the UI language, ensures
 * the data and image folders exist, runs the embedded schema script, and then shows the main
 * window. A second launch does none of that setup: it forwards its command-line arguments to the
 * running instance and shuts down. If the user settings file cannot be read, that file is deleted
 * and the defaults are reloaded before the language is read.
 */
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        // ユーザーごとに 1 つだけ起動する
        static Mutex mutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // The mutex name includes the user name, so instances are counted per user. The static
            // field keeps the mutex referenced for the whole run.
            mutex = new Mutex(true, "DORDARIO.DzIMAGE.DzImageViewer." + Environment.UserName, out createdNew);
            if (!createdNew)
            {
                // 2重起動: 引数を起動中のインスタンスへ渡して終了
                global::DORDARIO.DzIMAGE.DzImageViewer.MainWindow.InvokeIpc(Environment.GetCommandLineArgs());
                // Shutdown does not end this handler, so the return is needed to skip the setup
                // below.
                Shutdown();
                return;
            }

            string language;
            try
            {
                // Reading a setting is where a corrupt user.config surfaces as
                // ConfigurationErrorsException.
                language = UserSettings.Default.Language;
            }
            catch (ConfigurationErrorsException ex)
            {
                // ユーザー設定のリセットで空にされた user.config を削除して既定値で起動する
                File.Delete(ex.Filename ?? (ex.InnerException as ConfigurationErrorsException)?.Filename);
                // The file name may sit on the outer exception or on an inner
                // ConfigurationErrorsException. After deleting it, Reload lets the second read
                // fall back to default values.
                UserSettings.Default.Reload();
                language = UserSettings.Default.Language;
            }
            // An empty or null language leaves the current resource culture unchanged.
            if (!string.IsNullOrEmpty(language))
                I18n.ResourceService.Current.ChangeLanguage(language, false);

            // データフォルダと画像フォルダ
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(AppSettings.Default.DatabaseFile)));
            // ImageFileDir is already expanded, so %LOCALAPPDATA% becomes a real path before the
            // folder is created.
            Directory.CreateDirectory(AppSettings.Default.ImageFileDir);

            // テーブル・ビューの作成 (schema.sql)
            var dbw = new SimpleDBWriter();
            var cmd = dbw.NewCommand();
            // With SqlUpdate, the tablename field carries the whole SQL text, here the schema.sql
            // script read from the assembly's manifest resources.
            cmd.kind = SimpleDBWriter.CommandKind.SqlUpdate;
            using (var sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("schema.sql")))
                cmd.tablename = sr.ReadToEnd();
            dbw.CommandList.Add(cmd);
            // The schema runs before MainWindow exists, so the window's first queries find the
            // tables and views.
            dbw.DoWrite();

            new MainWindow().Show();
        }
    }
}
