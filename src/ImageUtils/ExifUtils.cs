/*
 * Reads capture metadata from a JPEG or QuickTime MOV byte array into an ExifInfo, and can blank
 * the two ID strings in place. For JPEG, WPF BitmapMetadata queries supply the standard tags. The
 * vendor makernote is then parsed by hand as a big-endian IFD, and its out-of-line values are
 * resolved against the TIFF header found at byte 12 of the file. For MOV, the code walks QuickTime
 * atoms (moov, trak, mdia, hdlr, mvhd, tkhd, udta, QVMI) using fixed offsets. Each removal method
 * parses the data first, then walks the same structures again and zeroes the string bytes in the
 * caller's array, which the caller must write back itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;

using System.Windows.Media.Imaging;

using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
    /// <summary>
    /// Exif情報関連ユーティリティ（写像専用）
    /// </summary>
    public class ExifUtils
    {
        /// <summary>Exif情報に含まれる製造元の名称</summary>
        private const string EXIF_MAKER = "DORDARIO COMPUTER CO.,LTD.";
        /// <summary>Exif情報に含まれる撮影機材情報に含まれるmakernote情報読み取り対象機種情報</summary>
        private static readonly string[] EXIF_MODELS = new string[] { "RX-6102", "DZ-D100", "DZ-C100" };

        /// <summary>MOV情報に含まれる製造元の名称</summary>
        private const string MOV_MAKER = "DORDARIO DIGITAL CAMERA";

        /// <summary>
        /// An IFD begins with a 2-byte entry count, and its entries follow immediately, so they
        /// start at byte 2 of the IFD.
        /// </summary>
        private const int IFD_TAGS_COUNT_OFFSET = 0;         // IFD内Tagsの数情報のシーク位置
        private const int IFD_TAGS_COUNT_LENGTH = sizeof(ushort);    // IFD内Tagsの数情報のサイズ
        private const int IFD_TAGS_OFFSET = IFD_TAGS_COUNT_OFFSET +
                                            IFD_TAGS_COUNT_LENGTH;   // IFD内Tagsのシーク位置
        /// <summary>
        /// Each entry is 12 bytes: 2-byte tag id, 2-byte type, 4-byte count and a 4-byte value
        /// field. The entry loops advance by this length.
        /// </summary>
        private const int IFD_TAG_LENGTH = sizeof(ushort) * 2 + sizeof(uint) * 2;   // IFD内Tag一つ辺りのバイト長
        private const int IFD_NEXT_IFD_POINTER_LENGTH = sizeof(uint);          // 次IFDオフセット情報のバイト長

        // IFD内Tag内各部の位置(Tag一つ辺り)
        private const int IFDTAG_TAG_OFFSET = 0;
        private const int IFDTAG_TYPE_OFFSET = 2;
        private const int IFDTAG_COUNT_OFFSET = 4;
        /// <summary>
        /// The value field holds the data itself when it fits in 4 bytes. Otherwise it holds an
        /// offset measured from the start of the TIFF header.
        /// </summary>
        private const int IFDTAG_DATA_OFFSET = 8;

        // makernote領域の位置
        private const int MAKERNOTE_HEADER_LENGTH = 6;                   // makernote内ヘッダー情報バイト長
        /// <summary>
        /// The makernote blob starts with a 6-byte header, so its IFD count is at byte 6 and its
        /// first entry at byte 8 (6 + 0 + 2).
        /// </summary>
        private const int MAKERNOTE_IFD_OFFSET = MAKERNOTE_HEADER_LENGTH;    // makernote内のIFD情報のシーク位置
        private const int MAKERNOTE_IFD_TAGS_OFFSET = MAKERNOTE_IFD_OFFSET + IFD_TAGS_OFFSET;   // makernote内のIFD内Tags情報のシーク位置

        // Tag ID
        private const int TAG_MAKE = 0x010F;             // 撮影機材に含まれる製造元名
        private const int TAG_MODEL = 0x0110;             // 撮影機材に含まれる型名
        private const int TAG_ORIENTATION = 0x0112;             // 撮影機材の向き情報
        private const int TAG_SOFTWARE = 0x0131;             // ソフトウェア情報
        private const int TAG_EXIFIFD = 0x8769;             // Exif情報IFDポインター
        private const int TAG_DATETIMEORIGINAL = 0x9003;             // 撮影日時
        private const int TAG_FOCALLENGTH = 0x920A;             // レンズ焦点距離
        private const int TAG_MAKERNOTE = 0x927C;             // メーカーノート情報
        private const int TAG_DIGITALZOOMRATIO = 0xA404;             // デジタルズーム倍率情報(分子uintと分母uintで分けて記録)
        private const int TAG_TARGETDISTANCE = 0x2022;             // 被写体までの距離
        private const int TAG_CAPTUREMODE = 0x3000;             // 写像モード
        private const int TAG_DRIVEMODE = 0x3001;             // ドライブモード
        private const int TAG_LEDLIGHTMODE = 0x3029;             // LED照明モード
        private const int TAG_DOCTORID = 0x311E;             // 検査者ID文字列
        private const int TAG_PATIENTID = 0x311F;             // 被写体ID文字列
        private const int TAG_CMOSPIXELSH = 0x2068;             // CMOS素子水平方向セル数
        private const int TAG_CMOSPIXELSV = 0x2069;             // CMOS素子垂直方向セル数
        private const int TAG_CMOSPITCH = 0x206A;             // CMOS素子ピッチ情報(分子分母で分けて記録)
        private const int TAG_COVERGLASSDISTANCE = 0x206B;             // カバーガラス間距離情報(分子分母で分けて記録)

        /// <summary>
        /// Bytes 4..7 of the TIFF header hold the offset of the 0th IFD, relative to the TIFF
        /// header start.
        /// </summary>
        private const int TIFF_0TH_IFD_POINTER_OFFSET = 4;           // IFDポインターのオフセット位置

        // mov関連
        private const int ATOM_FTYP = (((((((byte)'f') << 8) + ((byte)'t')) << 8) + ((byte)'y')) << 8) + ((byte)'p'); // ftypアトム
        /// <summary>
        /// A file whose first atom claims fewer than 16 bytes is rejected before any brand check.
        /// </summary>
        private const int SIZE_FTYP_MIN = 0x10;  //  ftypアトムのサイズ最小値
        private const int MAJOR_BRAND = (((((((byte)'q') << 8) + ((byte)'t')) << 8) + (byte)(' ')) << 8) + (byte)(' '); // quicktime

        /// <summary>
        /// Each four-character atom code is packed with the first character most significant. This
        /// equals what GetInt32Value returns for those four bytes read from the file, so atom types
        /// compare as plain ints.
        /// </summary>
        private const int ATOM_MOOV = (((((((byte)'m') << 8) + ((byte)'o')) << 8) + ((byte)'o')) << 8) + ((byte)'v');   // moovアトム
        private const int ATOM_MVHD = (((((((byte)'m') << 8) + ((byte)'v')) << 8) + ((byte)'h')) << 8) + ((byte)'d');   // mvhdアトム
        /// <summary>
        /// The mvhd offsets are counted from the atom's data start, the value SkipAtom returns. The
        /// first 4 bytes there are version and flags.
        /// </summary>
        private const int OFFSET_CREATIONTIME = 4;   // 作成時の時刻

        private const int OFFSET_TIMESCALE = 12;   // タイムスケール
        private const int OFFSET_DURATION = 16;   // 撮影時間

        private const int ATOM_TRAK = (((((((byte)'t') << 8) + ((byte)'r')) << 8) + ((byte)'a')) << 8) + ((byte)'k');   // trakアトム
        private const int ATOM_MDIA = (((((((byte)'m') << 8) + ((byte)'d')) << 8) + ((byte)'i')) << 8) + ((byte)'a');   // mdiaアトム
        private const int ATOM_HDLR = (((((((byte)'h') << 8) + ((byte)'d')) << 8) + ((byte)'l')) << 8) + ((byte)'r');   // hdlrアトム
        /// <summary>
        /// The hdlr offsets are also counted from the data start, past the 4-byte version/flags
        /// word.
        /// </summary>
        private const int OFFSET_COMPONENTTYPE = 4;
        private const int OFFSET_COMPONENTSUBTYPE = 8;
        private const int COMPONENTTYPE = (((((((byte)'m') << 8) + ((byte)'h')) << 8) + ((byte)'l')) << 8) + ((byte)'r');
        private const int COMPONENTSUBTYPE = (((((((byte)'v') << 8) + ((byte)'i')) << 8) + ((byte)'d')) << 8) + ((byte)'e');

        private const int ATOM_TKHD = (((((((byte)'t') << 8) + ((byte)'k')) << 8) + ((byte)'h')) << 8) + ((byte)'d');   // tkhdアトム
        /// <summary>
        /// The tkhd matrix is 36 bytes at data offset 0x28. Only the first 8 bytes and the 8 bytes
        /// at 0xC are compared for orientation.
        /// </summary>
        private const int OFFSET_MATRIXSTRUCTURE = 0x28;
        private const int LENGTH_MATRIXSTRUCTURE = 0x24;
        private const int OFFSET_AFFINE_AB = 0;
        private const int OFFSET_AFFINE_CD = 0xC;

        private const int ATOM_UDTA = (((((((byte)'u') << 8) + ((byte)'d')) << 8) + ((byte)'t')) << 8) + ((byte)'a');   // udtaアトム
        private const int ATOM_QVMI = (((((((byte)'Q') << 8) + ((byte)'V')) << 8) + ((byte)'M')) << 8) + ((byte)'I');   // QVMIアトム
        /// <summary>
        /// The QVMI fields lie back to back from the atom's data start: maker 0x00..0x17, model
        /// 0x18..0x23, doctor id 0x24..0x2E, patient id 0x2F..0x39.
        /// </summary>
        private const int OFFSET_MAKER = 0;  // 作成会社名称
        private const int SIZE_MAKER = 0x18;
        private const int OFFSET_MODEL = 0x18;  // 型名
        private const int SIZE_MODEL = 12;

        private const int OFFSET_DOCTORID = 0x24;  // 医師ID
        private const int SIZE_DOCTORID = 11;
        private const int OFFSET_PATIENTID = 0x2F;  // 患者ID
        private const int SIZE_PATIENTID = 11;
        private const int OFFSET_CAPTUREMODE = 0x3A;

        // 処理目的：ファイルのExif情報を参照
        /// <summary>
        /// ファイルのExif情報を参照
        /// </summary>
        /// <param name="data">ファイルの中身</param>
        /// <param name="ext">ファイル拡張(.jpg/.mov)</param>
        /// <returns>読み取った内容(ファイル拡張が有効でない場合は全てnull)</returns>
        public static ExifInfo GetExifInfo(byte[] data, string ext)
        {
            // The extension is lowercased first, so ".JPG" and ".MOV" are accepted. Any other
            // extension, including ".jpeg", gets a fresh ExifInfo with nothing filled in.
            switch (ext.ToLower())
            {
                case ".jpg": return GetExifInfo_Jpeg(data);
                case ".mov": return GetExifInfo_Mov(data);
                default: return new ExifInfo();
            }
        }

        // 処理目的：jpeg/mpoファイルのExif情報を参照
        /// <summary>
        /// jpeg/mpoファイルのExif情報を参照
        /// </summary>
        /// <param name="data">jpeg/mpoファイルの中身</param>
        /// <returns>読み取った内容</returns>
        private static ExifInfo GetExifInfo_Jpeg(byte[] data)
        {
            // Any exception thrown later is caught at the end, so the caller gets whatever fields
            // were set before the failure.
            ExifInfo exifinfo = new ExifInfo();

            try
            {
                byte[] makernote = null;
                int tiff = -1;
                using (MemoryStream stream = new MemoryStream(data, false))
                {
                    // DelayCreation lets the frame give metadata and pixel size without decoding
                    // the image up front.
                    BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(stream,
                            BitmapCreateOptions.DelayCreation,
                            BitmapCacheOption.None);
                    BitmapMetadata metadata = frame.Metadata as BitmapMetadata;

                    // jpegかチェック(拡張子だけでは信用できないため、コード上で)
                    exifinfo.IsJpeg = (metadata.Format.ToLower() == "jpg");
                    // The format check uses the decoder's metadata rather than the extension. A
                    // non-JPEG leaves IsJpeg false and returns before size or tags are read.
                    if (!exifinfo.IsJpeg) return exifinfo;            // メーカーノート情報を参照せず即終了

                    // 画像のサイズ参照
                    exifinfo.ImageSize = new Size(frame.PixelWidth, frame.PixelHeight);

                    // IFD: Image File Directory
                    // IFD 内 Tags：IFD内の各項目の情報
                    // Makernoteの情報もIFDの中にある。

                    // imageIdent
                    try { exifinfo.Make = metadata.GetQuery("/app1/ifd/{ushort=" + (TAG_MAKE).ToString() + "}") as string; }
                    catch { }
                    // Each GetQuery has its own try, so a missing or oddly typed tag leaves only
                    // that field unset. With "as string", a non-string value becomes null.
                    try { exifinfo.Model = metadata.GetQuery("/app1/ifd/{ushort=" + (TAG_MODEL).ToString() + "}") as string; }
                    catch { }
                    try
                    {
                        object obj = metadata.GetQuery("/app1/ifd/{ushort=" + (TAG_ORIENTATION).ToString() + "}");
                        // Orientation is set only when the query returns a value, and
                        // Convert.ToUInt16 accepts any numeric type the query returns.
                        if (obj != null) exifinfo.Orientation = Convert.ToUInt16(obj);
                    }
                    catch { }
                    try { exifinfo.Software = metadata.GetQuery("/app1/ifd/{ushort=" + (TAG_SOFTWARE).ToString() + "}") as string; }
                    catch { }

                    // 日時
                    try
                    {
                        // A missing tag gives null, which ParseExact rejects. The exception is
                        // swallowed and DateTimeOriginal stays unset.
                        exifinfo.DateTimeOriginal = DateTime.ParseExact(
                                                        metadata.GetQuery("/app1/ifd/exif/{ushort=" + (TAG_DATETIMEORIGINAL).ToString() + "}") as string,
                                                        "yyyy:MM:dd HH:mm:ss", null);
                    }
                    catch { }

                    // 機材情報
                    {
                        try
                        {
                            object obj = metadata.GetQuery("/app1/ifd/exif/{ushort=" + (TAG_FOCALLENGTH).ToString() + "}");
                            if (obj != null)
                            {
                                // The 64-bit value is split with the low 32 bits as numerator and
                                // the high 32 bits as denominator; 0x0000000A00000032 gives 50/10.
                                ulong value = Convert.ToUInt64(obj);
                                exifinfo.FocalLength = new ExifInfo.rational() { numerator = (uint)(value & 0xFFFFFFFF), denominator = (uint)(value >> 32) };
                            }
                        }
                        catch { }
                        try
                        {
                            object obj = metadata.GetQuery("/app1/ifd/exif/{ushort=" + (TAG_DIGITALZOOMRATIO).ToString() + "}");
                            if (obj != null)
                            {
                                ulong value = Convert.ToUInt64(obj);
                                exifinfo.DigitalZoomRatio = new ExifInfo.rational() { numerator = (uint)(value & 0xFFFFFFFF), denominator = (uint)(value >> 32) };
                            }
                        }
                        catch { }
                    }

                    // MakerNote
                    exifinfo.IsDordario = (exifinfo.Make == EXIF_MAKER);
                    // The makernote is fetched only when Make equals EXIF_MAKER exactly and Model
                    // is in EXIF_MODELS. Otherwise makernote stays null, and the method returns
                    // just after the using block.
                    if (exifinfo.IsDordario && EXIF_MODELS.Contains(exifinfo.Model))
                    {
                        // The blob is the raw makernote bytes. Its string and rational entries can
                        // still point outside the blob, into the whole file.
                        try { makernote = (metadata.GetQuery("/app1/ifd/exif/{ushort=" + (TAG_MAKERNOTE).ToString() + "}") as BitmapMetadataBlob)?.GetBlobValue(); }
                        catch { }
                    }
                }

                // メーカーノートは見つかった？
                if (makernote == null) return exifinfo;

                // メーカーノートから情報を読み取る（MakerNoteはTIFF形式の模様）
                // TIFF形式なのでIFD（Image File Directory）と呼ばれる構造物が内包されている。
                // IFD内にTag情報があり、情報項目ごとに記録される(二重の構造物)

                tiff = SearchTiffOffset(data);
                // SearchTiffOffset returns 12 only when the file starts with SOI and an APP1
                // segment whose identifier is "Exif" followed by two zero bytes. For any other
                // layout it returns -1, and the makernote is not parsed.
                if (tiff < 0) return exifinfo;    // ファイルには変なデータもあるので、ここでおしまいにすることも想定しておく。

                // All makernote reads go through GetUInt16Value/GetInt32Value, so the IFD is read
                // as big-endian. A blob shorter than the entries it declares throws, and the outer
                // catch ends parsing.
                int count = GetUInt16Value(makernote, MAKERNOTE_IFD_OFFSET + IFD_TAGS_COUNT_OFFSET);
                int tag = MAKERNOTE_IFD_TAGS_OFFSET;
                HashSet<int> loaded = new HashSet<int>();
                while (count > 0)
                {
                    // Unknown tags are skipped. When a tag appears twice, the later entry
                    // overwrites the earlier value.
                    int kind = GetUInt16Value(makernote, tag + IFDTAG_TAG_OFFSET);
                    bool known = true;
                    switch (kind)
                    {
                        // Inline values come from the entry's value field. For 16-bit values only
                        // its first two bytes are read, which is where a big-endian short sits
                        // inside the 4-byte field.
                        case TAG_TARGETDISTANCE: exifinfo.TargetDistance = GetInt32Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        case TAG_CAPTUREMODE: exifinfo.CaptureMode = GetUInt16Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        case TAG_DRIVEMODE: exifinfo.DriveMode = GetUInt16Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        case TAG_LEDLIGHTMODE: exifinfo.LedLightMode = GetUInt16Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        // Strings and rationals go through helpers that may follow the value field
                        // as an offset from the TIFF header, located inside the full file data.
                        case TAG_DOCTORID: exifinfo.DoctorID = GetMakerNoteString(makernote, tag, data, tiff); break;
                        case TAG_PATIENTID: exifinfo.PatientID = GetMakerNoteString(makernote, tag, data, tiff); break;
                        case TAG_CMOSPIXELSH: exifinfo.CmosPixelsH = GetUInt16Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        case TAG_CMOSPIXELSV: exifinfo.CmosPixelsV = GetUInt16Value(makernote, tag + IFDTAG_DATA_OFFSET); break;
                        case TAG_CMOSPITCH: exifinfo.CmosPitch = GetMakerNoteRational(makernote, tag, data, tiff); break;
                        case TAG_COVERGLASSDISTANCE: exifinfo.CoverGlassDistance = GetMakerNoteRational(makernote, tag, data, tiff); break;
                        default: known = false; break;
                    }

                    if (known) loaded.Add(kind);
                    count--;
                    tag += IFD_TAG_LENGTH;
                }

                // ピクセルピッチ算出
                if (exifinfo.DigitalZoomRatio != null &&
                    exifinfo.CaptureMode != null &&
                    (exifinfo.CaptureMode & 0xFF) >= 0x60 && (exifinfo.CaptureMode & 0xFF) <= 0x68)
                {
                    // A null CoverGlassDistance, CmosPitch or FocalLength throws here. The inner
                    // catch then leaves the PixelLength fields unset and keeps the other parsed
                    // fields.
                    try
                    {
                        ulong coverglass_num = exifinfo.CoverGlassDistance.numerator;
                        ulong coverglass_den = exifinfo.CoverGlassDistance.denominator;

                        // A high byte of 0x10 in CaptureMode selects the adjusted cover-glass
                        // distance below.
                        bool isopt = ((exifinfo.CaptureMode & 0xFF00) == 0x1000) ? true : false;
                        if (isopt)
                        {
                            // This adds 523/25 to the cover-glass fraction without leaving
                            // integers: 2959/100 becomes (2959*25 + 100*523)/(100*25) =
                            // 126275/2500 = 50.51.
                            coverglass_num = coverglass_num * 25 + coverglass_den * 523;
                            coverglass_den = coverglass_den * 25;
                        }

                        // The result is CmosPitch × coverglass ÷ FocalLength ÷ DigitalZoomRatio,
                        // kept as one numerator/denominator pair. The focal and zoom fractions are
                        // inverted by swapping their parts between the two products.
                        ulong pixellen_num = exifinfo.CmosPitch.numerator
                                           * coverglass_num
                                           * exifinfo.FocalLength.denominator
                                           * exifinfo.DigitalZoomRatio.denominator;
                        ulong pixellen_den = exifinfo.CmosPitch.denominator
                                           * coverglass_den
                                           * exifinfo.FocalLength.numerator
                                           * exifinfo.DigitalZoomRatio.numerator;

                        // Low byte 0x63..0x65 is a subset of the 0x60..0x68 range checked above.
                        // Those modes also get the 9/8 factor and the smaller constant on the next
                        // lines.
                        bool is9promode = ((exifinfo.CaptureMode & 0xFF) >= 0x63 && (exifinfo.CaptureMode & 0xFF) <= 0x65);
                        if (is9promode)
                        {
                            pixellen_num = pixellen_num * 9;
                            pixellen_den = pixellen_den * 8;
                        }
                        // Worked case (not adjusted, not 0x63..0x65): pitch 1/1, coverglass 10/1,
                        // focal 5/1, zoom 2/1, width 1000 gives 51840/10000 = 5.184.
                        pixellen_num = pixellen_num * (ulong)(is9promode ? 0x1110 : 0x1440);
                        pixellen_den = pixellen_den * (ulong)(exifinfo.ImageSize.Width);

                        // A zero numerator or denominator, such as a zero focal length or zoom
                        // numerator, leaves all three PixelLength fields unset.
                        if (pixellen_num > 0 && pixellen_den != 0)
                        {
                            // The exact fraction is stored next to the decimal so that
                            // NormalizePixelLength can copy it later.
                            exifinfo.PixelLength = (decimal)pixellen_num / (decimal)pixellen_den;
                            exifinfo.PixelLengthNumerator = pixellen_num;
                            exifinfo.PixelLengthDenominator = pixellen_den;
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch(Exception)
            {
            }

            return exifinfo;
        }

        /// <summary>
        /// Exif情報MakerNote内から文字列を取得
        /// </summary>
        /// <param name="makernote">MakerNoteの中身</param>
        /// <param name="makernote_offset">文字列Tagの位置</param>
        /// <param name="data">ファイルの中身</param>
        /// <param name="tiff_offset">makernoteの位置されるTIFF Headerの基点</param>
        /// <returns>取得した文字列</returns>
        private static string GetMakerNoteString(byte[] makernote, int makernote_offset, byte[] data, int tiff_offset)
        {
            // For a string entry, the count field is the byte length including any terminator. It
            // is read as a signed 32-bit value.
            int length = GetInt32Value(makernote, makernote_offset + IFDTAG_COUNT_OFFSET);
            int offset = makernote_offset + IFDTAG_DATA_OFFSET;
            byte[] target = null;
            // Strings of up to 4 bytes are read from the value field inside the makernote array
            // itself. Longer ones are read from the whole file at TIFF start plus the stored
            // offset.
            if (length <= sizeof(int))
            {
                // IFD内に収まる長さなので、直接格納されている。
                target = makernote;
            }
            else
            {
                // TIFF Header基点からのオフセットで参照されている。
                target = data;
                // The stored offset is relative to the TIFF header, so tiff_offset (12) is added
                // to turn it into an index into data.
                offset = tiff_offset + GetInt32Value(makernote, offset);
            }

            byte[] chars = new byte[length];
            Array.Copy(target, offset, chars, 0, length);

            // Bytes after the first zero are dropped. A count of 0 yields an empty string, not
            // null.
            return Encoding.ASCII.GetString(chars.TakeWhile((byte b) => b != 0).ToArray());
        }

        /// <summary>
        /// Exif情報MakerNote内から有理数を取得
        /// </summary>
        /// <param name="makernnote">MakerNoteの中身</param>
        /// <param name="makernote_offset">数値Tagの位置</param>
        /// <param name="data">ファイルの中身</param>
        /// <param name="tiff_offset">makernoteの位置されるTIFF Headerの基点</param>
        /// <returns>取得した有理数</returns>
        private static ExifInfo.rational GetMakerNoteRational(byte[] makernnote, int makernote_offset,
                                                                 byte[] data, int tiff_offset)
        {
            // A rational never fits in the 4-byte value field, so that field is always treated as
            // an offset from the TIFF header.
            int offset = GetInt32Value(makernnote, makernote_offset + IFDTAG_DATA_OFFSET);

            const int RATIONAL_SIZE = sizeof(ulong);  // 有理数のTIFF上のサイズ
            byte[] m = new byte[RATIONAL_SIZE];
            Array.Copy(data, tiff_offset + offset, m, 0, RATIONAL_SIZE);
            // Reversing all 8 bytes puts the big-endian numerator into bytes 4..7 and the
            // denominator into bytes 0..3, each now in host order. For example, 00 00 00 03 00 00
            // 09 C4 becomes C4 09 00 00 03 00 00 00, giving 3/2500.
            Array.Reverse(m);

            return new ExifInfo.rational() { numerator = BitConverter.ToUInt32(m, 4), denominator = BitConverter.ToUInt32(m, 0) };
        }

        /// <summary>
        /// makernote/IFD構造のファイル中で開始位置を検索
        /// </summary>
        /// <param name="data">jpegの中身</param>
        /// <returns>TIFF開始位置（見つからなかったら-1）</returns>
        private static int SearchTiffOffset(byte[] data)
        {
            // jpegファイル上のApp1情報を探して、見つかった場所がTIFF構造物の基点となる。
            if
            (   data.Length >= 12 &&
                BitConverter.ToUInt32(data, 0) == 0xE1FFD8FF &&   // SOIマーカーに続いてAPP1マーカー
                BitConverter.ToUInt32(data, 6) == BitConverter.ToUInt32(Encoding.ASCII.GetBytes("Exif"), 0) &&
                BitConverter.ToUInt16(data, 10) == 0
            )
                return 12;
            else
                return -1;
        }

        /// <summary>
        /// 画素ピッチ情報を正規化
        /// </summary>
        /// <param name="info">処理対象情報</param>
        public static void NormalizePixelLength(VPicturesInformation info)
        {
            // The file is re-read from info.ImagePath. Any read or parse exception is swallowed,
            // and info may be left partly updated.
            try
            {
                // Only stills that already have a PixelLength are processed; movies and stills
                // without one are left untouched.
                if (info.PixelLength == null || info.IsMovie) return;

                // ファイルのExif情報から画素ピッチ情報を読み直す
                var target = ExifUtils.GetExifInfo_Jpeg(File.ReadAllBytes(info.ImagePath));
                // Normalization goes ahead only when the re-read sensor data matches 5184×3888
                // pixels, CmosPitch×2500/den == 3 and CoverGlassDistance×100/den == 2959, using
                // integer division. A missing CmosPitch or CoverGlassDistance throws inside that
                // check and ends the method silently.
                if (target.PixelLength == null) return;

                // 撮影機材のCMOS素子・カバーガラス情報が一致しない場合は正規化しない
                if ((target.CmosPixelsH == 5184 && target.CmosPixelsV == 3888 && target.CmosPitch.numerator * 2500 / target.CmosPitch.denominator == 3 && target.CoverGlassDistance.numerator*100/target.CoverGlassDistance.denominator==2959 )==false) return;

                // 読み取った値で画素ピッチを再設定
                info.PixelLengthNumerator = target.PixelLengthNumerator;
                // The exact fraction from the re-parse is copied unchanged. Only the floating
                // PixelLength is recomputed below, with a different formula.
                info.PixelLengthDenominator = target.PixelLengthDenominator;

                // CaptureModeから光学系の組合せを判断
                bool isopt = ((target.CaptureMode & 0xFF00) == 0x1000) ? true : false;
                // The same CaptureMode tests as in GetExifInfo_Jpeg choose between two flags.
                bool is9promode = ((target.CaptureMode & 0xFF) >= 0x63 && (target.CaptureMode & 0xFF) <= 0x65) ? true : false;
                // The two flags pick one of four fixed factors, which replace the CmosPitch ×
                // coverglass ÷ FocalLength product.
                double opt_pitch = isopt ? (is9promode ? 37.73954946216535 : 39.506159) : (is9promode ? 22.427246 : 23.477078);
                // Worked case (neither flag, zoom 2/1, width 1000): 23.477078 × 1 / (2 × 1000) =
                // 0.011738539.
                info.PixelLength = opt_pitch * target.DigitalZoomRatio.denominator / (target.DigitalZoomRatio.numerator *
                                 target.ImageSize.Width) ;
            }
            catch
            {
            }
        }


        // 処理目的：ファイル中の個人情報を削除
        /// <summary>
        /// ファイル中の個人情報を削除（退避はしない）
        /// </summary>
        /// <param name="data">ファイルの中身</param>
        /// <param name="ext">ファイル拡張(.jpg/.mov)</param>
        /// <returns>true:処理成功 / false:処理失敗</returns>
        public static bool RemovePrivateExifData(byte[] data, string ext)
        {
            // Unknown extensions return false without touching data, and ".jpeg" is not accepted.
            switch (ext.ToLower())
            {
                case ".jpg": return RemovePrivateExifData_Jpeg(data);
                case ".mov": return RemovePrivateExifData_Mov(data);
                default: return false;
            }
        }

        // 処理目的：jpeg/mpoファイル中の個人情報を削除
        /// <summary>
        /// jpeg/mpoファイル中の個人情報を削除（退避はしない）
        /// </summary>
        /// <param name="data">jpeg/mpoファイルの中身</param>
        /// <returns>true:処理成功 / false:処理失敗</returns>
        private static bool RemovePrivateExifData_Jpeg(byte[] data)
        {
            // The full parse runs first. Only IDs it found are cleared, so a file without the
            // maker/model match or the SOI+APP1 layout returns false.
            ExifInfo exifinfo = GetExifInfo_Jpeg(data);
            // After a previous removal the count fields are zero, and the parse yields empty
            // strings instead of null. A second call therefore still reaches the clearing step.
            if (exifinfo.DoctorID == null && exifinfo.PatientID == null) return false;

            // The clearing step locates the tag again from the raw TIFF structure, independently
            // of the BitmapMetadata path used to parse.
            if (exifinfo.DoctorID != null) RemoveMakerNoteString(data, TAG_DOCTORID);
            if (exifinfo.PatientID != null) RemoveMakerNoteString(data, TAG_PATIENTID);
            // The result reports only that the parse found an ID; RemoveMakerNoteString returns
            // nothing.
            return true;
        }


        /// <summary>
        /// MakerNote内の文字列情報（DocterIDや患者ID）を消す
        /// </summary>
        /// <param name="data">jpeg/mpoファイルの中身</param>
        /// <param name="tag">削除したい情報Tag</param>
        private static void RemoveMakerNoteString(byte[] data, int tag)
        {
            // This walks the TIFF structure in the file bytes: IFD0, then the Exif IFD pointer,
            // then the MakerNote entry, then the makernote's own IFD.
            int tiff = SearchTiffOffset(data);                          // TIFF位置を探す
            if (tiff < 0) return;                                       // 見つからない

            // The 0th IFD pointer is relative to the TIFF header, so tiff is added to make it a
            // file index.
            int ifdoffset = tiff + GetInt32Value(data, tiff + TIFF_0TH_IFD_POINTER_OFFSET);                            // TIFF中のIFDの位置を探す
            if (ifdoffset < 0) return;                                  // 見つからない

            // SearchNextTagOffset returns the Exif IFD pointer from the matching IFD0 entry, again
            // relative to the TIFF header.
            int exifoffset = tiff + SearchNextTagOffset(data, ifdoffset, TAG_EXIFIFD);                  // EXIF IFDの位置を探す
            if (exifoffset < 0) return;                                 // 見つからない

            // For the MakerNote entry, the value field is the offset of the makernote bytes, so
            // this points at the start of its 6-byte header.
            int makernoteoffset = tiff + SearchNextTagOffset(data, exifoffset, TAG_MAKERNOTE);          // makernote IFDの位置を探す
            if (makernoteoffset < 0) return;                            // 見つからない

            // The makernote IFD starts after the 6-byte header. SearchTagOffset returns the
            // position of the entry itself, not of its value.
            int targetoffset = SearchTagOffset(data, makernoteoffset + MAKERNOTE_IFD_OFFSET, tag);   // makernote IFD内の削除したい文字列情報を探す
            if (targetoffset < 0) return;                               // 見つからない

            // Same length rule as GetMakerNoteString: more than 4 bytes means the characters live
            // outside the entry.
            int length = GetInt32Value(data, targetoffset + IFDTAG_COUNT_OFFSET);                      // 削除したい文字列情報の長さを取得

            // 消したい文字列がIFDの外にあるか判定する
            if (length > sizeof(int))                                    // IFDの外に格納されていたら・・・
            {
                // TIFF基点からのオフセット位置にある文字列を消す
                int stroffset = tiff + GetInt32Value(data, targetoffset + IFDTAG_DATA_OFFSET);
                // The out-of-line characters are zeroed first, because the next step erases the
                // offset needed to find them.
                Array.Clear(data, stroffset, length);                    // 現物を消す
            }
            // Zeroing count and value keeps the tag id and type in place. Later parses then see a
            // zero-length inline string and return an empty string.
            Array.Clear(data, targetoffset + IFDTAG_COUNT_OFFSET, sizeof(int) + sizeof(int));   // 参照方法を消す
        }

        /// <summary>
        /// 対象となるTagのポインター位置を取得する
        /// </summary>
        /// <param name="data">jpeg/mpoファイルの中身</param>
        /// <param name="offset">Tagの検索を開始する位置</param>
        /// <param name="tag">検索したいタグ番号</param>
        /// <returns>Tagのポインター位置（見つからない場合<0)</returns>
        private static int SearchTagOffset(byte[] data, int offset, int tag)
        {
            // The count is the IFD's first two bytes. The scan is linear, and the first entry with
            // the requested tag wins.
            int count = GetUInt16Value(data, offset);      // IFD内のTag個数を参照
            offset += IFD_TAGS_OFFSET;

            for (; count > 0; count--, offset += IFD_TAG_LENGTH)
            {
                // Only the 2-byte tag id is compared. The returned offset points at the start of
                // the 12-byte entry.
                if (GetUInt16Value(data, offset) == tag) return offset;
            }
            // A count of 0 or no matching tag gives -1.
            return -1;
        }

        /// <summary>
        /// 対象となるTagにぶら下げられている次IFDポインターを取得する
        /// </summary>
        /// <param name="data">jpeg/mpoファイルの中身</param>
        /// <param name="offset">Tagの検索を開始する位置</param>
        /// <param name="tag">検索したいタグ番号</param>
        /// <returns>次IFDポインター（見つからない場合<0)</returns>
        private static int SearchNextTagOffset(byte[] data, int offset, int tag)
        {
            // The found entry's value field is returned as a signed int. It is an offset relative
            // to the TIFF header, and the caller adds the base.
            offset = SearchTagOffset(data, offset, tag);
            if (offset >= 0)
                return GetInt32Value(data, offset + IFDTAG_DATA_OFFSET);     // 次IFDポインター取得
            else
                return -1;
        }

        /// <summary>
        /// 整数値取得
        /// </summary>
        /// <param name="data">取得対象情報</param>
        /// <param name="offset">取得位置</param>
        /// <returns>取得値</returns>
        private static int GetInt32Value(byte[] data, int offset)
        {
            // Reads 4 bytes at offset as big-endian by reversing them before BitConverter, which
            // assumes a little-endian host. Reading past the end of data throws.
            int length = sizeof(int);
            byte[] m = new byte[length];
            Array.Copy(data, offset, m, 0, length);
            Array.Reverse(m);

            return BitConverter.ToInt32(m, 0);
        }

        /// <summary>
        /// 整数値取得
        /// </summary>
        /// <param name="data">取得対象情報</param>
        /// <param name="offset">取得位置</param>
        /// <returns>取得値</returns>
        private static ushort GetUInt16Value(byte[] data, int offset)
        {
            // Same byte reversal for a 2-byte big-endian value.
            int length = sizeof(ushort);
            byte[] m = new byte[length];
            Array.Copy(data, offset, m, 0, length);
            Array.Reverse(m);

            return BitConverter.ToUInt16(m, 0);
        }

        #region 2014/11/07 MOVにも対応
        //--------------------------

        // 処理目的：movファイルのExif情報を参照
        /// <summary>
        /// movファイルのExif情報を参照
        /// </summary>
        /// <param name="data">movファイルの中身</param>
        /// <returns>読み取った内容</returns>
        private static ExifInfo GetExifInfo_Mov(byte[] data)
        {
            // The nested catches let the time fields survive a failure in the orientation or QVMI
            // reads.
            ExifInfo exifinfo = new ExifInfo();
            try
            {
                // ファイルがそもそもmovかチェック
                int size = GetInt32Value(data, 0);
                {
                    // The first atom's size also serves as the offset where scanning for moov
                    // begins, right after ftyp.
                    if (size < SIZE_FTYP_MIN) return exifinfo;
                    // Both checks compare packed four-character codes; the major brand at byte 8
                    // must be "qt" followed by two spaces.
                    if (GetInt32Value(data, 4) != ATOM_FTYP) return exifinfo;      // ファイルタイプはmovに適するftypかどうか調べる
                    if (GetInt32Value(data, 8) != MAJOR_BRAND) return exifinfo;   // ファイルフォーマットはQuickTimeである
                }

                // Movieトラックまで飛ばす
                int moov;     // moovアトムの位置
                {
                    // Each SkipAtom returns a data start, so the next search begins at the first
                    // child atom. Only the first trak is examined.
                    moov = SkipAtom(data, size, ATOM_MOOV);                   // ftypアトムの後からmoovアトムにオフセット移動
                    // If the first trak's handler is not a video media handler, the method returns
                    // with only the ftyp checks done and no fields set.
                    int trak = SkipAtom(data, moov, ATOM_TRAK);                   // trakアトムにオフセット移動
                    int mdia = SkipAtom(data, trak, ATOM_MDIA);                   // mdiaアトムにオフセット移動
                    int hdlr = SkipAtom(data, mdia, ATOM_HDLR);                   // hdlrアトムにオフセット移動

                    // ビデオかどうかチェック
                    if (GetInt32Value(data, hdlr + OFFSET_COMPONENTTYPE) != COMPONENTTYPE) return exifinfo;
                    if (GetInt32Value(data, hdlr + OFFSET_COMPONENTSUBTYPE) != COMPONENTSUBTYPE) return exifinfo;

                    // ビデオの記録日時を読み取る
                    int mvhd = SkipAtom(data, moov, ATOM_MVHD);
                    // These are 32-bit reads at fixed offsets, matching a version-0 mvhd layout.
                    int creationtime = GetInt32Value(data, mvhd + OFFSET_CREATIONTIME);
                    int timescale = GetInt32Value(data, mvhd + OFFSET_TIMESCALE);
                    int duration = GetInt32Value(data, mvhd + OFFSET_DURATION);

                    // 時刻の起点は1904/1/1 0:00:00
                    exifinfo.DateTimeOriginal = (new DateTime(1904, 1, 1)).AddSeconds((UInt32)creationtime);
                    // Integer division keeps whole seconds only: duration 9000 with timescale 600
                    // gives 15 s, 150,000,000 ticks. A timescale of 0 throws into the outer catch
                    // after DateTimeOriginal is set, leaving IsMov false.
                    exifinfo.RecordTime = new TimeSpan((long)(duration / timescale) * 10 * 1000 * 1000);
                    // IsMov is set only after the time fields are read successfully.
                    exifinfo.IsMov = true;

                    // 動画の向きを読み取る
                    try
                    {
                        // Each orientation code maps to the two matrix words, compared as raw
                        // ulongs in host byte order as they come from BitConverter without
                        // reversal.
                        Dictionary<ushort, ulong[]> ori = new Dictionary<ushort, ulong[]>(){
                            { 6,new ulong[]{ 0x0000010000000000, 0x000000000000ffff}},
                            { 3,new ulong[]{ 0x000000000000ffff, 0x0000ffff00000000}},
                            { 8,new ulong[]{ 0x0000ffff00000000, 0x0000000000000100}}
                        };

                        // tkhd is searched among the children of the same first trak whose hdlr
                        // was checked.
                        int tkhd = SkipAtom(data, trak, ATOM_TKHD);   // tkhdアトムにオフセット移動
                        byte[] mtx = new byte[LENGTH_MATRIXSTRUCTURE];
                        // A matrix that runs past the end of data throws, and the local catch
                        // leaves Orientation unset.
                        Array.Copy(data, tkhd + OFFSET_MATRIXSTRUCTURE, mtx, 0, LENGTH_MATRIXSTRUCTURE);
                        ulong ab = BitConverter.ToUInt64(mtx, OFFSET_AFFINE_AB);
                        ulong cd = BitConverter.ToUInt64(mtx, OFFSET_AFFINE_CD);

                        // When the matrix matches no table entry, Orientation stays unset.
                        foreach (ushort value in ori.Keys)
                        {
                            ulong[] mb = ori[value];
                            if (mb[0] != ab || mb[1] != cd) continue;
                            exifinfo.Orientation = value;
                            break;
                        }
                    }
                    catch { }    // 向き情報が読めない場合は無視する
                }

                // QVMIアトムへ移動
                try
                {
                    // udta must be found by scanning siblings from moov's first child, and QVMI by
                    // scanning from udta's first child. A missing atom throws InvalidDataException
                    // or an array error, caught below.
                    int udta = SkipAtom(data, moov, ATOM_UDTA);
                    int qvmi = SkipAtom(data, udta, ATOM_QVMI);

                    {
                        // Make and Model are taken up to their first zero byte within fixed widths
                        // of 24 and 12 bytes.
                        exifinfo.Make = GetString(data, qvmi + OFFSET_MAKER, SIZE_MAKER);   // 作成者
                        exifinfo.Model = GetString(data, qvmi + OFFSET_MODEL, SIZE_MODEL);   // 機種名

                        exifinfo.IsDordario = (exifinfo.Make == MOV_MAKER);   // 製造元の一致
                        // The IDs are read only for MOV_MAKER with a model in EXIF_MODELS. For
                        // anything else DoctorID and PatientID stay null, so the removal step
                        // returns false.
                        if (exifinfo.IsDordario == false || EXIF_MODELS.Contains(exifinfo.Model) == false)
                            return exifinfo;                         // 個人情報アトムは記載がない可能性がある。
                    }

                    {
                        // Each ID is at most 11 bytes. An all-zero field yields an empty string,
                        // not null.
                        string doctorid = GetString(data, qvmi + OFFSET_DOCTORID, SIZE_DOCTORID);
                        string patientid = GetString(data, qvmi + OFFSET_PATIENTID, SIZE_PATIENTID);

                        exifinfo.DoctorID = doctorid;
                        exifinfo.PatientID = patientid;
                    }
                }
                catch { }
            }
            catch { }

            return exifinfo;
        }

        /// <summary>
        /// アトムにオフセット移動
        /// </summary>
        /// <param name="data">処理対象データ</param>
        /// <param name="offset">検索開始位置</param>
        /// <param name="atom">検索対象アトム文字列</param>
        /// <returns>検索対象アトムのデータ部のオフセット位置</returns>
        private static int SkipAtom(byte[] data, int offset, UInt32 atom)
        {
            // The search moves across sibling atoms, starting at offset, until the type word at
            // current + 4 matches.
            int current = offset;
            // The scan is not bounded by the parent atom. It ends only on a match or on an invalid
            // size.
            while (GetInt32Value(data, current + 4) != (int)atom)
            {
                int size = GetInt32Value(data, current);
                // Sizes below 8, including the values 0 and 1 used for special size forms, and
                // sizes that run past the array end, throw InvalidDataException.
                if (size < 0x8 || size > data.Length - current)
                    throw new InvalidDataException();
                current += size;
            }
            // 8 skips the 4-byte size and 4-byte type, so callers get the data start.
            return current + 0x8;
        }

        /// <summary>
        /// 指定された文字列を取得
        /// </summary>
        /// <param name="data">処理対象データ</param>
        /// <param name="offset">取得位置</param>
        /// <param name="maxlength">最大取得長</param>
        /// <returns>取得された文字列</returns>
        private static string GetString(byte[] data, int offset, int maxlength)
        {
            // Exactly maxlength bytes are copied, so a field near the end of data throws rather
            // than being truncated.
            byte[] chars = new byte[maxlength];
            Array.Copy(data, offset, chars, 0, maxlength);

            // ASCII decoding stops at the first zero byte.
            return Encoding.ASCII.GetString(chars.TakeWhile((byte b) => b != 0).ToArray());
        }

        // 処理目的：mov中の個人情報を削除
        /// <summary>
        /// mov中の個人情報を削除（退避はしない）
        /// </summary>
        /// <param name="data">movの中身</param>
        /// <returns>true:処理成功 / false:処理失敗</returns>
        private static bool RemovePrivateExifData_Mov(byte[] data)
        {
            // As with JPEG, only IDs the parse found are cleared. Cleared fields later read back
            // as empty strings, so a second call returns true again.
            ExifInfo exifinfo = GetExifInfo_Mov(data);
            if (exifinfo.DoctorID == null && exifinfo.PatientID == null) return false;

            // Scanning from 0 steps over ftyp as a sibling, so it reaches the same moov as the
            // parse.
            int moov = SkipAtom(data, 0x0, ATOM_MOOV);    // moovアトムまで飛ばす
            int udta = SkipAtom(data, moov, ATOM_UDTA);   // udtaアトムまで飛ばす
            int qvmi = SkipAtom(data, udta, ATOM_QVMI);   // QVMIアトムまで飛ばす

            // Zeroing the full 11-byte fields leaves no tail after a shorter ID. The atom sizes
            // are unchanged.
            if (exifinfo.DoctorID != null) Array.Clear(data, qvmi + OFFSET_DOCTORID, SIZE_DOCTORID);       // 医師ID削除
            if (exifinfo.PatientID != null) Array.Clear(data, qvmi + OFFSET_PATIENTID, SIZE_PATIENTID);    // 患者ID削除
            // True means at least one ID field was zeroed in data; writing the file is left to the
            // caller.
            return true;
        }
        //--------------------------
        #endregion

    }
}
