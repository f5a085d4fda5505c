// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack, not served): the folder pick that
// PictureOutputExWindow calls, done with WinForms' FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        /// <summary>
        /// Always picks a folder, ignoring owner and IsFolderPicker; the library picks files unless
        /// IsFolderPicker is set.
        /// </summary>
        public CommonFileDialogResult ShowDialog(Window owner)
        {
            using (var d = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory })
            {
                if (d.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = d.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose() { }
    }
}
