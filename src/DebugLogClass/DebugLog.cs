/*
 * Appends timestamped lines to DzImageViewer.log in the database file's folder, serializing
 * writers within the process and swallowing every error so logging never throws to callers.
 */
using System;
using System.IO;

namespace DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass
{
    /// <summary>
    /// デバッグログ (データベースのフォルダの DzImageViewer.log に時刻付きで追記)
    /// </summary>
    public static class DebugLog
    {
        static readonly object lockobj = new object();

        public static void WriteLines(params string[] lines)
        {
            try
            {
                var dir = Path.GetDirectoryName(AppSettings.Default.DatabaseFile);
                // The stamp is taken once per call, so all lines of one call share the same time.
                var stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ");
                lock (lockobj)
                {
                    Directory.CreateDirectory(dir);
                    // The folder is created under the same lock in case logging happens before
                    // startup has created it.
                    File.AppendAllLines(Path.Combine(dir, "DzImageViewer.log"), Array.ConvertAll(lines, o => stamp + o));
                }
            }
            catch
            {
            }
        }
    }
}
