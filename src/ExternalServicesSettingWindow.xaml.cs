/*
 * Modal dialog for choosing which installed external services are enabled. The constructor finds
 * each installed name with FindName, makes that element visible and stores its enabled state in
 * Tag. The OK handler reads the Tags back and saves them through EnabledServices. Cancel closes
 * without saving.
 */
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// ExternalServicesSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExternalServicesSettingWindow : Window
    {
        public ExternalServicesSettingWindow()
        {
            InitializeComponent();
            var installed = ExternalServicesSettings.InstalledServices;
            var enabled = ExternalServicesSettings.EnabledServices;
            foreach (var item in installed)
            {
                // Installed names with no element of that name in the window are skipped here and
                // in the OK handler, so this dialog cannot enable them.
                if (FindName(item) is FrameworkElement element)
                {
                    element.Visibility = Visibility.Visible;
                    element.Tag = enabled.Contains(item);
                }
            }
        }

        public static void DoSetting()
        {
            var window = new ExternalServicesSettingWindow();
            window.ShowDialog();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            var installed = ExternalServicesSettings.InstalledServices;
            var enabled = new List<string>();
            foreach (var item in installed)
            {
                if (FindName(item) is FrameworkElement element)
                {
                    if (element.Visibility != Visibility.Visible) { continue; }
                    // Convert.ToBoolean reads a null Tag as false, so such an element is saved as
                    // disabled.
                    if (Convert.ToBoolean(element.Tag)) { enabled.Add(item); }
                }
            }
            // Replaces the whole stored list, so earlier names not gathered above are dropped.
            ExternalServicesSettings.EnabledServices = enabled;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
