/*
 * Wraps a baseline JPEG photo, unchanged, in a DICOM Part 10 file as a VL Photographic Image.
 * CreateDicomData reads the size from the JPEG's SOF0 header, writes the preamble and the file
 * meta group, then the dataset in ascending tag order in Explicit VR Little Endian, and ends with
 * the JPEG as one encapsulated pixel fragment. Text encodes string values by the chosen Specific
 * Character Set, and Add and Tag write each element header. CheckDicom lets callers filter out
 * items that cannot be converted.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
    /// <summary>
    /// DICOM(Part 10)ファイル作成ユーティリティ（JPEG静止画をVL Photographic Imageとして格納する）
    /// </summary>
    public static class DicomUtils
    {
        /// <summary>DICOMオブジェクト生成時のエラー</summary>
        public class CreateDicomDataException : Exception
        {
            public CreateDicomDataException(string message) : base(message) { }
        }

        private const string SOP_CLASS_UID = "1.2.840.10008.5.1.4.1.1.77.1.4";         // VL Photographic Image Storage
        private const string TRANSFER_SYNTAX_UID = "1.2.840.10008.1.2.4.50";            // JPEG Baseline (Process 1)
        private const string IMPLEMENTATION_CLASS_UID = "2.25.229585069218489497640624526364632384401";

        #region 公開メソッド

        /// <summary>
        /// DICOM出力できる画像（JPEG静止画）かどうか
        /// </summary>
        public static bool CheckDicom(VPicturesInformation item)
        {
            // A null file name gives an empty extension and fails the check; upper-casing lets
            // .jpg and .Jpeg match as well.
            var ext = Path.GetExtension(item.FilePhysicalName ?? "").ToUpper();
            return !item.IsMovie && (ext == ".JPG" || ext == ".JPEG");
        }

        /// <summary>
        /// JPEGファイルの中身からDICOMファイルの中身を作る
        /// </summary>
        /// <param name="item">画像情報（患者IDは匿名化済み）</param>
        /// <param name="jpeg">JPEGファイルの中身</param>
        /// <param name="specificCharacterSet">Specific Character Set (0008,0005) の値</param>
        /// <returns>DICOMファイルの中身</returns>
        public static byte[] CreateDicomData(VPicturesInformation item, byte[] jpeg, string specificCharacterSet)
        {
            // A null set is treated like an empty one: (0008,0005) is left out and all text stays
            // in the default ASCII repertoire.
            var scs = specificCharacterSet ?? "";
            // Read first, so a file that is not JPEG, or a JPEG this code does not support, throws
            // before any output is built.
            var size = ReadJpegSize(jpeg);
            // The same UID goes into (0002,0003) and (0008,0018), which must match.
            var instanceUid = NewUid();
            // Without a capture date, the date and time elements are written with zero length.
            var date = item.CaptureDate?.ToString("yyyyMMdd") ?? "";
            var time = item.CaptureDate?.ToString("HHmmss") ?? "";

            // ファイルメタ情報 (0002,xxxx)
            var meta = new MemoryStream();
            // The meta group is built in its own stream first because its group length (0002,0000)
            // must come before it and counts only its bytes.
            Add(meta, 0x0002, 0x0001, "OB", new byte[] { 0, 1 });
            Add(meta, 0x0002, 0x0002, "UI", Uid(SOP_CLASS_UID));
            Add(meta, 0x0002, 0x0003, "UI", Uid(instanceUid));
            Add(meta, 0x0002, 0x0010, "UI", Uid(TRANSFER_SYNTAX_UID));
            Add(meta, 0x0002, 0x0012, "UI", Uid(IMPLEMENTATION_CLASS_UID));

            var ms = new MemoryStream();
            ms.Write(new byte[128], 0, 128);
            ms.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
            Add(ms, 0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length));
            meta.WriteTo(ms);

            // データセット
            if (scs != "") Add(ms, 0x0008, 0x0005, "CS", Text(scs));
            Add(ms, 0x0008, 0x0008, "CS", Text("ORIGINAL\\PRIMARY"));
            Add(ms, 0x0008, 0x0016, "UI", Uid(SOP_CLASS_UID));
            Add(ms, 0x0008, 0x0018, "UI", Uid(instanceUid));
            Add(ms, 0x0008, 0x0020, "DA", Text(date));                  // Study Date
            Add(ms, 0x0008, 0x0021, "DA", Text(date));                  // Series Date
            Add(ms, 0x0008, 0x0023, "DA", Text(date));                  // Content Date
            Add(ms, 0x0008, 0x0030, "TM", Text(time));                  // Study Time
            Add(ms, 0x0008, 0x0031, "TM", Text(time));                  // Series Time
            Add(ms, 0x0008, 0x0033, "TM", Text(time));                  // Content Time
            Add(ms, 0x0008, 0x0050, "SH", Text(""));                    // Accession Number
            Add(ms, 0x0008, 0x0060, "CS", Text("XC"));                  // Modality: External-camera Photography
            Add(ms, 0x0008, 0x0070, "LO", Text("DORDARIO"));
            Add(ms, 0x0008, 0x0090, "PN", Text(""));                    // Referring Physician's Name
            Add(ms, 0x0008, 0x1090, "LO", Text(item.CameraModel, scs));
            // The person name is Family^First; with no first name it is only the family name, and
            // with no family name it begins with the caret.
            Add(ms, 0x0010, 0x0010, "PN", Text(item.FamilyName + (item.FirstName != null ? "^" + item.FirstName : ""), scs));
            Add(ms, 0x0010, 0x0020, "LO", Text(item.PatientCode, scs));
            Add(ms, 0x0010, 0x0030, "DA", Text(item.BirthDate?.ToString("yyyyMMdd")));
            Add(ms, 0x0010, 0x0040, "CS", Text(item.GenderFlag == 0 ? "M" : item.GenderFlag == 1 ? "F" : ""));
            // New study and series UIDs on every call, so each exported file forms its own study
            // and series.
            Add(ms, 0x0020, 0x000D, "UI", Uid(NewUid()));               // Study Instance UID
            Add(ms, 0x0020, 0x000E, "UI", Uid(NewUid()));               // Series Instance UID
            Add(ms, 0x0020, 0x0010, "SH", Text(""));                    // Study ID
            Add(ms, 0x0020, 0x0011, "IS", Text(""));                    // Series Number
            Add(ms, 0x0020, 0x0013, "IS", Text(""));                    // Instance Number
            // Three samples per pixel, interleaved (planar configuration 0), matching the
            // 3-component frame that ReadJpegSize requires.
            Add(ms, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)3));
            Add(ms, 0x0028, 0x0004, "CS", Text("YBR_FULL_422"));
            Add(ms, 0x0028, 0x0006, "US", BitConverter.GetBytes((ushort)0));
            // Item1 is the SOF0 height and Item2 the width; both are 16-bit in JPEG, so the casts
            // keep them whole.
            Add(ms, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)size.Item1));  // Rows
            Add(ms, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)size.Item2));  // Columns
            Add(ms, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)8));
            Add(ms, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)8));
            Add(ms, 0x0028, 0x0102, "US", BitConverter.GetBytes((ushort)7));
            Add(ms, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)0));
            Add(ms, 0x0028, 0x2110, "CS", Text("01"));                  // Lossy Image Compression
            Add(ms, 0x0040, 0x0555, "SQ", new byte[0]);                 // Acquisition Context Sequence (空)

            // Pixel Data: 未定義長のカプセル化（空のBasic Offset Table、JPEG全体を1フラグメント、Sequence Delimiter）
            Tag(ms, 0x7FE0, 0x0010, "OB", 0xFFFFFFFF);
            // The first item is the Basic Offset Table, left empty because there is a single
            // frame.
            Tag(ms, 0xFFFE, 0xE000, null, 0);
            // The fragment length is rounded up to even; a 12345-byte JPEG gets item length 12346
            // and one zero pad byte.
            Tag(ms, 0xFFFE, 0xE000, null, (uint)(jpeg.Length + jpeg.Length % 2));
            ms.Write(jpeg, 0, jpeg.Length);
            if (jpeg.Length % 2 != 0) ms.WriteByte(0);
            Tag(ms, 0xFFFE, 0xE0DD, null, 0);

            return ms.ToArray();
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// JPEGのフレームヘッダー(SOF0)から高さと幅を読む
        /// </summary>
        private static Tuple<int, int> ReadJpegSize(byte[] jpeg)
        {
            // Needs the SOI marker FF D8 at the start; anything shorter or different is rejected.
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
                throw new CreateDicomDataException("not a JPEG file (no SOI)");

            // Walks the segments: at i come FF, a marker byte and a big-endian length that counts
            // itself, so the next marker is at i + 2 + length (an APP0 at 2 with length 16 leads
            // to 20). Stops at SOS (DA), at a byte that is not FF, or when fewer than ten bytes
            // remain.
            for (var i = 2; i + 9 < jpeg.Length && jpeg[i] == 0xFF && jpeg[i + 1] != 0xDA; i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]))
            {
                // In SOF0, i+4 is the precision, i+5..6 the height, i+7..8 the width and i+9 the
                // component count; progressive or grayscale images fall through to the error.
                if (jpeg[i + 1] == 0xC0 && jpeg[i + 9] == 3)      // ベースライン、3成分
                    return Tuple.Create(jpeg[i + 5] << 8 | jpeg[i + 6], jpeg[i + 7] << 8 | jpeg[i + 8]);
            }
            throw new CreateDicomDataException("no baseline JPEG frame header (SOF0) with 3 components");
        }

        /// <summary>新しいUID（2.25.＋UUIDの10進表記）</summary>
        private static string NewUid()
        {
            // The appended zero byte keeps the little-endian BigInteger non-negative, so the
            // 128-bit value prints as at most 39 digits and the UID stays within 64 characters.
            return "2.25." + new BigInteger(Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] Uid(string uid)
        {
            var b = Encoding.ASCII.GetBytes(uid);
            return b.Length % 2 == 0 ? b : b.Concat(new byte[] { 0 }).ToArray();    // UIは NULL で偶数長にする
        }

        private static bool IsSingleByte(char c)
        {
            return c < 0x80 || (c >= 0xFF61 && c <= 0xFF9F);    // ASCII・半角カナ (JIS X 0201)
        }

        /// <summary>
        /// 文字列を Specific Character Set に従って符号化する（空白で偶数長にする）
        /// </summary>
        private static byte[] Text(string s, string scs = "")
        {
            s = s ?? "";
            byte[] b;
            switch (scs)
            {
                case "ISO_IR 192":      // UTF-8
                    b = Encoding.UTF8.GetBytes(s);
                    break;
                case "ISO_IR 13":       // JIS X 0201 (半角カナ)
                    // Characters outside ASCII and halfwidth katakana become '?', so code page 932
                    // emits only single bytes.
                    b = Encoding.GetEncoding(932).GetBytes(new string(s.Select(c => IsSingleByte(c) ? c : '?').ToArray()));
                    break;
                case "\\ISO 2022 IR 87":    // ASCII + JIS X 0208 (ESC $ B で漢字、区切り文字の前と末尾で ESC ( B)
                    b = Encoding.GetEncoding(50220).GetBytes(s);
                    break;
                case "ISO 2022 IR 13\\ISO 2022 IR 87":   // JIS X 0201 + JIS X 0208 (漢字の後は ESC ( J で戻す)
                    // Splits the text into alternating runs of single-byte characters and other
                    // characters; single-byte runs go through code page 932, the others through
                    // ISO-2022-JP.
                    b = Regex.Matches(s, @"[\u0000-\u007F\uFF61-\uFF9F]+|[^\u0000-\u007F\uFF61-\uFF9F]+").Cast<Match>().SelectMany(m =>
                    {
                        if (IsSingleByte(m.Value[0])) return Encoding.GetEncoding(932).GetBytes(m.Value);
                        var j = Encoding.GetEncoding(50220).GetBytes(m.Value);      // ESC $ B ... ESC ( B
                        // ISO-2022-JP ends a run with ESC ( B; changing that final byte to J
                        // switches back to JIS X 0201 Roman instead.
                        if (j[j.Length - 1] == 'B') j[j.Length - 1] = (byte)'J';
                        return j;
                    }).ToArray();
                    break;
                default:                // 既定のレパートリー (ASCII)
                    b = Encoding.ASCII.GetBytes(s);
                    break;
            }
            return b.Length % 2 == 0 ? b : b.Concat(new[] { (byte)' ' }).ToArray();
        }

        /// <summary>
        /// データ要素を1つ書く（Explicit VR Little Endian）
        /// </summary>
        private static void Add(Stream s, ushort group, ushort element, string vr, byte[] value)
        {
            Tag(s, group, element, vr, (uint)value.Length);
            s.Write(value, 0, value.Length);
        }

        private static void Tag(Stream s, ushort group, ushort element, string vr, uint length)
        {
            // BinaryWriter writes little endian; it is flushed but not disposed, because disposing
            // it would close the caller's stream.
            var w = new BinaryWriter(s);
            w.Write(group);
            w.Write(element);
            if (vr == null)                             // Item / Delimiter
                w.Write(length);
            else if (vr == "OB" || vr == "SQ" || vr == "UN" || vr == "UT")
            {
                w.Write(Encoding.ASCII.GetBytes(vr));
                w.Write((ushort)0);
                w.Write(length);
            }
            else
            {
                w.Write(Encoding.ASCII.GetBytes(vr));
                // All other VRs carry a 16-bit length, so their values must stay below 65536
                // bytes.
                w.Write((ushort)length);
            }
            w.Flush();
        }

        #endregion
    }
}
