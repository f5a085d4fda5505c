/*
 * Holds metadata read from an image or movie file as plain settable properties with no logic of
 * their own. Nullable types let a value be absent rather than zero. The nested rational keeps a
 * numerator and denominator as two uints without computing their quotient.
 */
using System;

namespace DORDARIO.DzIMAGE.DzImageViewer.ImageUtils
{
  /// <summary>
  /// Exif情報の保持クラス
  /// </summary>
  public class ExifInfo
  {
    /// <summary>
    /// JPEG出力である
    /// </summary>
    public bool IsJpeg { get; set; }

    /// <summary>
    /// Mov出力である
    /// </summary>
    public bool IsMov { get; set; }

    public string Make { get; set; }
    public string Model { get; set; }
    public ushort? Orientation { get; set; }
    public string Software { get; set; }
    public DateTime? DateTimeOriginal { get; set; }
    public rational FocalLength { get; set; }
    public rational DigitalZoomRatio { get; set; }
    public int? TargetDistance { get; set; }
    public ushort? CaptureMode { get; set; }
    public ushort? DriveMode { get; set; }
    public ushort? LedLightMode { get; set; }
    public string DoctorID { get; set; }
    public string PatientID { get; set; }
    public ushort? CmosPixelsH { get; set; }
    public ushort? CmosPixelsV { get; set; }
    public rational CmosPitch { get; set; }
    public rational CoverGlassDistance { get; set; }

    /// <summary>
    /// Pixel length is kept both as a raw fraction and as a decimal, and nothing here keeps the two
    /// in step.
    /// </summary>
    public ulong? PixelLengthNumerator { get; set; }
    public ulong? PixelLengthDenominator { get; set; }
    public decimal? PixelLength { get; set; }

    public TimeSpan? RecordTime { get; set; }

    /// <summary>
    /// 画像サイズ
    /// </summary>
    public System.Drawing.Size ImageSize { get; set; }

    /// <summary>
    /// CASIO製画像である
    /// </summary>
    public bool IsDordario { get; set; }

    /// <summary>
    /// Plain holder for an unsigned fraction; neither part is checked when set.
    /// </summary>
    public class rational
    {
      public uint numerator { get; set; }
      public uint denominator { get; set; }
    }
  }
}
