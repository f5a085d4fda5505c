/*
 * Switches the display language through one shared instance: it builds a culture that carries the
 * chosen date pattern, applies it to the resources and to the threads, saves the name if asked,
 * then notifies bindings.
 */
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace DORDARIO.DzIMAGE.DzImageViewer.I18n
{
    /// <summary>
    /// 表示言語の切り替え
    /// </summary>
    public class ResourceService : INotifyPropertyChanged
    {
        public static ResourceService Current { get; } = new ResourceService();

        public event PropertyChangedEventHandler PropertyChanged;

        // 言語 (ja-JP / en-US) を切り替える。save が true ならユーザー設定に保存する
        public void ChangeLanguage(string name, bool save)
        {
            var culture = new CultureInfo(name);
            // Overrides the culture's own short date pattern, so dates follow the date-format menu
            // choice and not the language's default.
            culture.DateTimeFormat.ShortDatePattern = DateFormatResouces.DateFormat;
            TextResources.Culture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            if (save)
            {
                UserSettings.Default.Language = name;
                UserSettings.Default.Save();
            }
            // A null property name signals that every property changed, so all bindings on this
            // object refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
