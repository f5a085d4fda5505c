/*
 * Imports picture and movie files into the image folder and the pictures table, counting each
 * outcome. Import calls ImportFile for each file and turns any exception into a failure, so every
 * file adds exactly one to num_import, num_skip or num_fail. ImportFile hashes the bytes and skips
 * a file whose hash is already on a non-deleted row. It then reads Exif and camera model data,
 * copies the bytes under a new GUID-based name, and inserts one row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using DORDARIO.DzIMAGE.DzImageViewer.DebugLogClass;
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.SimpleDBAccess;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 写像ファイル(.JPG/.MOV)の取込（ファイル取込とカメラ通信で共用）
    /// </summary>
    public class PictureImporter
    {
        #region 取込結果
        public int num_import = 0;
        public int num_skip = 0;
        public int num_fail = 0;
        #endregion

        #region 対象ファイル
        public static bool IsPictureFile(string path)
        {
            // The check is case-insensitive through ToUpper, so "a.jpg" matches, while ".jpeg" and
            // paths with no extension do not.
            return new[] { ".JPG", ".MOV" }.Contains(Path.GetExtension(path).ToUpper());
        }

        // フォルダ内（サブフォルダを含む）の写像ファイル
        public static List<string> GetPictureFiles(string folder)
        {
            // ToList forces the walk here, so a missing or unreadable folder throws from this
            // call, not per file.
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Where(IsPictureFile).ToList();
        }
        #endregion

        #region 取込処理
        public PictureImporter Import(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                try
                {
                    ImportFile(file);
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLines("[PictureImporter]", file, ex.Message);
                    num_fail++;
                }
            }
            // Returns itself so a WaitWindow func can hand the filled counters back to
            // ImportFiles.
            return this;
        }

        void ImportFile(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            string hash;
            using (var sha = SHA256.Create())
            {
                // Produces lowercase hex with no dashes, 64 characters for SHA-256, in the form
                // that col_file_sha256_hash is compared against.
                hash = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLower();
            }

            // 登録済み（削除されていない）の同じファイルはスキップ
            var dbr = new SimpleDBReader();
            dbr.tablename = "tbl_pictures_information";
            dbr.fields.Add("id");
            dbr.where.format = "col_file_sha256_hash = @hash AND col_delete_flag = 0";
            dbr.where.args.Add("@hash", hash);
            var dt = dbr.DoRead();
            // A null table means the read failed, and an empty table means a new file. Rows
            // flagged as deleted do not block a re-import of the same bytes.
            if (dt == null) { num_fail++; return; }
            if (dt.Rows.Count > 0) { num_skip++; return; }

            string ext = Path.GetExtension(path);
            ExifInfo exif = ExifUtils.GetExifInfo(data, ext);
            // A file that ExifUtils reports as neither JPEG nor MOV counts as a failure before
            // anything is copied.
            if (!exif.IsJpeg && !exif.IsMov) { num_fail++; return; }
            ExifReader.ReadModelResult model = new ExifReader().ReadModel(path);

            // 画像フォルダへ新しい物理名でコピー
            string dir = AppSettings.Default.ImageFileDir;
            // A GUID in "N" form is 32 hex digits, so "a.jpg" becomes 32 uppercase hex characters
            // plus ".JPG". The original name is kept only in col_file_original_name.
            string physicalname = Guid.NewGuid().ToString("N").ToUpper() + ext.ToUpper();
            string dest = Path.Combine(dir, physicalname);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(dest, data);

            var dbw = new SimpleDBWriter();
            var cmd = dbw.NewCommand();
            cmd.kind = SimpleDBWriter.CommandKind.INSERT;    // col_retrieve_date は既定値（現在時刻）
            // For INSERT the whole SQL goes in tablename and fields holds the named parameters.
            // @orientation fills both orientation columns.
            cmd.tablename = "INSERT INTO tbl_pictures_information (col_doctor_code, col_patient_code, col_capture_date, col_orientation, col_orientation_org, col_pixel_length, "
                          + "col_file_physical_name, col_file_original_name, col_file_size, col_file_sha256_hash, col_is_movie, col_camera_model, col_capture_mode) "
                          + "VALUES (@doctor, @patient, @capture, @orientation, @orientation, @pixellength, @physical, @original, @size, @hash, @movie, @model, @mode)";
            cmd.fields.Add("@doctor", string.IsNullOrEmpty(exif.DoctorID) ? null : exif.DoctorID);
            cmd.fields.Add("@patient", string.IsNullOrEmpty(exif.PatientID) ? null : exif.PatientID);
            cmd.fields.Add("@capture", exif.DateTimeOriginal);
            cmd.fields.Add("@orientation", (int?)exif.Orientation);
            cmd.fields.Add("@pixellength", (double?)exif.PixelLength);
            cmd.fields.Add("@physical", physicalname);
            cmd.fields.Add("@original", Path.GetFileName(path));
            cmd.fields.Add("@size", data.Length);
            cmd.fields.Add("@hash", hash);
            cmd.fields.Add("@movie", exif.IsMov);
            cmd.fields.Add("@model", model?.model);
            cmd.fields.Add("@mode", (int?)model?.capturemode);
            dbw.CommandList.Add(cmd);
            if (!dbw.DoWrite())
            {
                // Removing the copy means a failed insert leaves no unregistered file in the image
                // folder.
                File.Delete(dest);
                num_fail++;
                return;
            }
            num_import++;
        }
        #endregion
    }
}
