/*
 * Reads a camera model name and a capture mode from a JPEG or MOV file, picking the parser by file
 * extension. Both parsers read fixed-size chunks into the shared BUF and decode big-endian
 * integers from it, so each helper call sees whatever the latest fs.Read left there. The JPEG path
 * checks a fixed header, walks IFD0 for the Make and Model tags, follows the Exif SubIFD to the
 * MakerNote and takes the capture mode from its tag 0x3000. The MOV path checks a fixed header,
 * scans boxes down to the user-data block and compares the maker bytes before taking the model
 * text.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
  /// <summary>
  /// Dz専用exif情報読込クラス
  /// </summary>
  public class ExifReader
  {
    /// <summary>
    /// Jpeg(Dz用JPEG)ファイルヘッダー情報
    /// </summary>
    readonly byte[] HEADER =
    {
      0xFF,0xD8,0xFF,0xE1,0x00,0x00,0x45,0x78,
      0x69,0x66,0x00,0x00,0x4D,0x4D,0x00,0x2A
    };

    /// <summary>
    /// 出力対象の型番
    /// </summary>
    /// <remarks>
    /// モーション再生のソート番号充当のため、順序厳守
    /// </remarks>
    readonly string[] MODELS =
    {
      "RX-6102",
      "DZ-D100",
      "DZ-C100",
    };

    /// <summary>
    /// Mov(Dz用Mov)ファイルヘッダー情報
    /// </summary>
    readonly byte[] HEADER_MOV =
    {
      0x00, 0x00, 0x00, 0x14, 0x66, 0x74, 0x79, 0x70,
      0x71, 0x74, 0x20, 0x20
    };

    /// <summary>
    /// Compared at offset 4 of the user-data block with its trailing NUL included; its 28 bytes end
    /// where the model text at offset 32 begins.
    /// </summary>
    readonly byte[] MAKER_MOV = Encoding.ASCII.GetBytes("QVMIDORDARIO DIGITAL CAMERA\0");   // ExifUtils.MOV_MAKER


    /// <summary>
    /// 作成者
    /// </summary>
    private const string MAKER = "DORDARIO COMPUTER CO.,LTD.";

    /// <summary>
    /// Scratch buffer shared by every read; 44 bytes fits the largest single read, the user-data
    /// block in readmodel_mov.
    /// </summary>
    private byte[] BUF = new byte[44];
    private Encoding enc = Encoding.ASCII;

    /// <summary>
    /// ファイルから必要なパラメータを読み取る
    /// </summary>
    /// <param name="filepath">ファイルパス</param>
    /// <returns>モデル値</returns>
    public ReadModelResult ReadModel(string filepath)
    {
      string retModel = null;
      // Unknown extensions give null. A MOV model, even the empty string returned on a mismatch,
      // is wrapped with capture mode 0, while null from an exception stays null.
      switch (Path.GetExtension(filepath).ToUpper())
      {
        case ".JPG":
          return readmodel_jpg(filepath);
        case ".MOV":
          retModel = readmodel_mov(filepath);
          return retModel != null ? new ReadModelResult() { model = retModel, capturemode = 0 } : null;
        default:
          return null;
      }
    }

    public class ReadModelResult
    {
      public string model;
      public ushort capturemode;
    }

    private ReadModelResult readmodel_jpg(string filepath)
    {
      string maker = null, model = null;
      // A format mismatch or a missing file returns this with an empty model, and other exceptions
      // return null.
      ReadModelResult ret = new ReadModelResult() { model = "", capturemode = 0 };
      try
      {
        using (var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          if (fs.Length < 20)
            return ret;
          // ヘッダー読込
          fs.Read(BUF, 0, 20);
          // Gives the end of the APP1 segment: 2 SOI bytes, 2 marker bytes and the length field at
          // bytes 4-5, which counts itself, so a length of 0x1000 gives 4100. Every later offset
          // must stay within it.
          long fsmax = 2 + readUInt16(4) + 2;
          if (fsmax > fs.Length)
            return ret;
          // Cleared so the header compare ignores the variable length, which HEADER holds as
          // zeros.
          BUF[4] = 0; BUF[5] = 0;
          // ヘッダーチェック
          for (int i = 0; i < 16; i++)
          {
            if (BUF[i] != HEADER[i])
              return ret;
          }
          // Exifヘッダー位置
          long mkip = 14 + readUInt32(16);
          if (mkip < 22 || mkip > fsmax) return ret;
          // IFD0のフィールド数へ移動
          fs.Seek(mkip - 20 - 2, SeekOrigin.Current);
          fs.Read(BUF, 0, 2);
          int fldcnt = readUInt16(0);
          int step = 0;
          while (--fldcnt >= 0)
          {
            // Advancing first lets the bound check cover the whole 12-byte entry before it is
            // read.
            mkip += 12;
            if (mkip > fsmax) break;
            fs.Read(BUF, 0, 12);
            switch (readUInt16(0))
            {
              // Maker
              case 0x10F:
                // Make and Model may appear in either order; whichever is seen second checks the
                // maker and stores the model.
                if (step != 0) break;
                maker = readstr(fs, fsmax, mkip);
                if (maker != MAKER) return ret;
                if (model == null) break;
                // The model is stored before the MODELS check, so an unlisted model is still
                // returned by name with capture mode 0.
                ret.model = model;
                if (!MODELS.Contains(model)) return ret;
                break;
              // Model
              case 0x110:
                if (step != 0) break;
                model = readstr(fs, fsmax, mkip);
                if (model == null) return ret;
                if (maker == null) break;
                ret.model = model;
                if (!MODELS.Contains(model)) return ret;
                break;
              // SubIFD
              case 0x8769:
                if (step != 0) break;
                // The SubIFD pointer must be a single LONG (type 4, count 1). Its target replaces
                // fldcnt and mkip, so the loop goes on through the SubIFD entries instead of the
                // rest of IFD0.
                if (maker == null || model == null) return ret;
                if (readUInt16(2) != 4 || readUInt32(4) != 0x00000001) return ret;
                long p = 12 + readUInt32(8);
                if (p + 2 > fsmax) return ret;
                fs.Seek(p - mkip, SeekOrigin.Current);
                fs.Read(BUF, 0, 2);
                fldcnt = readUInt16(0);
                mkip = fs.Position;
                step = 1;
                break;
              // MakerNote
              case 0x927C:
                if (step != 1) break;
                // MakerNote data must be type 7. It starts with a 4-byte signature and two zero
                // bytes, followed by the entry count the loop switches to.
                if (readUInt16(2) != 7) return ret;
                p = 12 + readUInt32(8);
                if (p + 6 + 2 > fsmax) return ret;
                fs.Seek(p - mkip, SeekOrigin.Current);
                fs.Read(BUF, 0, 8);
                if (readUInt32(0) != 0x51564300 || readUInt16(4) != 0x0) return ret;
                fldcnt = readUInt16(6);
                mkip = fs.Position;
                step = 2;
                break;
              // Mode
              case 0x3000:
                if (step != 2) break;
                // Mode must be a SHORT with count 2; the first value, in bytes 8-9, is the capture
                // mode. Any 0x3000 entry ends the scan, whether it matches or not.
                if (readUInt16(2) == 3 && readUInt32(4) == 2)
                  ret.capturemode = readUInt16(8);
                return ret;
            }
          }
          return ret;
        }
      }
      catch (FileNotFoundException)
      {
        return ret;
      }
      catch (Exception)
      {
        return null;
      }
    }

    private ushort readUInt16(long pos)
    {
      // Big-endian, the byte order HEADER demands; the bytes 0x01 0x10 give 0x110.
      return (ushort)((BUF[pos] << 8) | BUF[pos + 1]);
    }

    private uint readUInt32(long pos)
    {
      return (uint)(BUF[pos] << 24) | (uint)(BUF[pos + 1] << 16) | (uint)(BUF[pos + 2]) << 8 | BUF[pos + 3];
    }

    private string readstr(FileStream fs, long flen, long pos)
    {
      // Only ASCII-type entries (type 2) are accepted. pos is the stream position just past the
      // entry, and the value offset is TIFF-relative, hence the + 12.
      if (BUF[2] != 0x00 || BUF[3] != 0x02) return null;
      int strlen = (BUF[4] << 24) | (BUF[5] << 16) | BUF[6] << 8 | BUF[7];
      // Text longer than 4 bytes lies elsewhere, so the code seeks to it, reads it and seeks back
      // to pos, leaving the caller's entry walk undisturbed.
      if (strlen > 4)
      {
        long nd = (uint)((BUF[8] << 24) | BUF[9] << 16 | BUF[10] << 8 | BUF[11]) + 12L;
        if (nd + strlen > flen) return null;
        byte[] b = new byte[strlen];
        fs.Seek(nd - pos, SeekOrigin.Current);
        fs.Read(b, 0, strlen);
        fs.Seek(-(nd - pos + strlen), SeekOrigin.Current);
        // 終端文字は除去する
        if (b[strlen - 1] != 0x00) return null;
        return enc.GetString(b, 0, strlen - 1);
      }
      else if (strlen > 0)
      {
        // 終端文字は除去する
        if (BUF[8 + strlen - 1] != 0x00) return null;
        // Up to 4 bytes sit inline in bytes 8-11; a count of 3 yields BUF[8..9] when BUF[10] is
        // NUL.
        return enc.GetString(BUF, 8, strlen - 1);
      }
      // A zero count, or one whose top bit makes strlen negative, ends here.
      return null;
    }

    private string readmodel_mov(string filepath)
    {
      try
      {
        using (var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          // left counts the unread bytes after the 20-byte header; only the first 12 header bytes
          // are compared.
          var left = fs.Length - 20;
          if (left < 0)
          {
            return "";
          }
          // ヘッダー読込
          fs.Read(BUF, 0, 20);
          // ヘッダーチェック
          for (int i = 0; i < 12; i++)
          {
            if (BUF[i] != HEADER_MOV[i])
            {
              return "";
            }
          }
          // Udtaを検出
          while (true)
          {
            left -= 8;
            if (left < 0)
            {
              return "";
            }
            fs.Read(BUF, 0, 8);
            // A box size includes its 8-byte header, so a size below 8 makes siz negative and
            // stops the scan.
            long siz = (uint)((BUF[0] << 24) | (BUF[1] << 16) | (BUF[2] << 8) | BUF[3]) - 8L;
            if (siz < 0)
            {
              return "";
            }
            var typ = (uint)(BUF[4] << 24) | (uint)(BUF[5] << 16) | (uint)(BUF[6] << 8) | BUF[7];
            // モーションデータのヘッダ
            if (typ == 0x6D6F6F76)
              continue;
            // The movie container is not skipped, so the scan steps into its child boxes. The
            // user-data type stops the scan with the stream at its contents.
            if (typ == 0x75647461)
              break;
            // Any other box is skipped whole, once it is known to fit in what remains.
            left -= siz;
            if (left < 0)
            {
              return "";
            }
            fs.Seek(siz, SeekOrigin.Current);
          }
          if (left < 44)
          {
            return "";
          }
          // Udtaを読込
          fs.Read(BUF, 0, 44);
          // The first child's size must cover all 44 bytes read; the maker bytes follow from
          // offset 4.
          if (((uint)((BUF[0] << 24) | (BUF[1] << 16) | (BUF[2] << 8) | BUF[3])) < 44)
          {
            return "";
          }
          for (int i = 0; i < MAKER_MOV.Length; i++)
          {
            if (BUF[i + 4] != MAKER_MOV[i])
            {
              return "";
            }
          }
          // The model text runs from offset 32 to the first zero, at most 12 bytes; if there is no
          // zero, all 12 are taken.
          var vals = BUF.Skip(32).TakeWhile(o => o != 0).ToArray();
          return enc.GetString(vals);
        }
      }
      catch (FileNotFoundException)
      {
        return "";
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
