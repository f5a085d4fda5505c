/*
 * Maps the stored DateFormatIndex to one of three date patterns; setting Index saves user settings
 * at once, and an index outside 0 to 2 makes DateFormat throw.
 */
namespace DORDARIO.DzIMAGE.DzImageViewer.I18n
{
    /// <summary>
    /// 日付の表示形式 (メニューの Tag が Index)
    /// </summary>
    public static class DateFormatResouces
    {
        static readonly string[] formats = { "yyyy/MM/dd", "dd/MM/yyyy", "MM/dd/yyyy" };

        public static int Index
        {
            get { return UserSettings.Default.DateFormatIndex; }
            set { UserSettings.Default.DateFormatIndex = value; UserSettings.Default.Save(); }
        }

        public static string DateFormat { get { return formats[Index]; } }
    }
}
