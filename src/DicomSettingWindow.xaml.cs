/*
 * Lets the user choose the DICOM specific character set for picture output. The choice is kept in
 * scs: radio buttons check themselves when their Tag matches it and update it when checked. Only
 * OK writes it back to the params object, so Cancel leaves it unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using DORDARIO.DzIMAGE.DzImageViewer.I18n;

namespace DORDARIO.DzIMAGE.DzImageViewer {
    /// <summary>
    /// DicomSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DicomSettingWindow : Window {
        private PictureOutputExWindow.PictureOutputParams pop { get; set; }
        private string scs { get; set; }

        internal DicomSettingWindow(PictureOutputExWindow.PictureOutputParams pop) {
            this.pop = pop;
            this.scs = pop.DicomSpecificCharacterSet;
            InitializeComponent();
        }

        /// <summary>
        /// Blocks until the dialog closes, so the caller can read the result from pop right after.
        /// </summary>
        internal static void DoSetting(PictureOutputExWindow.PictureOutputParams pop) {
            new DicomSettingWindow(pop).ShowDialog();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e) {
            pop.DicomSpecificCharacterSet = scs;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void RadioButton_Loaded(object sender, RoutedEventArgs e) {
            RadioButton o = sender as RadioButton;
            // A null scs also checks any button whose Tag is null or not a string.
            if (o.Tag as string == scs) o.IsChecked = true;
        }

        private void RadioButton_Loaded_ja(object sender, RoutedEventArgs e) {
            // Outside the ja-JP culture this button is hidden and never pre-checked.
            if (TextResources.Culture.Name != "ja-JP")
                (sender as RadioButton).Visibility = Visibility.Collapsed;
            else
                RadioButton_Loaded(sender, e);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e) {
            scs = (sender as RadioButton).Tag as string;
        }
    }
}
