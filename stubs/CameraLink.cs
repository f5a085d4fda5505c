// Stand-in for the DORDARIO camera link (the camera is a USB device; its link library is not part of this source).
// A folder stands for the camera's memory: UserSettings.Default.CameraFolder ("" = no camera). The camera is connected
// while that folder exists, the .JPG/.MOV files in it (and its subfolders) are the pictures on the camera, and setting
// the camera's clock writes the time into the file CLOCK.TXT there.
using System;
using System.Collections.Generic;
using System.IO;

namespace DORDARIO.DzIMAGE.DzImageViewer.CameraLink
{
    public static class CameraDevice
    {
        static string Folder { get { return UserSettings.Default.CameraFolder; } }

        /// <summary>カメラが接続されている</summary>
        public static bool IsConnected { get { return !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder); } }

        /// <summary>カメラ内の写像ファイル（取込元パス）</summary>
        public static List<string> GetPictureFiles()
        {
            return PictureImporter.GetPictureFiles(Folder);
        }

        /// <summary>カメラの時計を設定</summary>
        public static void SetClock(DateTime time)
        {
            File.WriteAllText(Path.Combine(Folder, "CLOCK.TXT"), time.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
