using System.Reflection;
using System.Windows;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// VersionInfoWindow.xaml の相互作用ロジック
    /// 製品名とアセンブリのバージョンを表示する
    /// </summary>
    public partial class VersionInfoWindow : Window
    {
        public VersionInfoWindow()
        {
            InitializeComponent();
            Assembly assm = Assembly.GetExecutingAssembly();
            textBlockProductName.Text = AppSettings.Default.ProductName;
            // This is the assembly version from the metadata, not the file version.
            runVersion.Text = assm.GetName().Version.ToString();
            textBlockCopyright.Text = assm.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }
    }
}
