/*
 * Builds synthetic camera files in memory and checks ExifReader and ExifUtils on them. Be writes
 * big-endian values; Jpeg wraps a big-endian TIFF block holding IFD0 Make and Model, an Exif IFD
 * pointer and a maker note IFD with one capture-mode entry; Mov nests QuickTime atoms for the
 * movie header, a rotated track, a video handler and a user-data record with maker, model and two
 * IDs. Read writes the bytes to a temporary file because ExifReader takes a path, and deletes it
 * afterwards. Tests cover model and capture mode, movie metadata, ID removal and malformed or
 * truncated input.
 */
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DzImageViewer.Tests
{
    // ExifReader (JPEG and MOV) and ExifUtils' MOV path; ExifUtils' JPEG path needs WPF (BitmapFrame) and cannot run under Mono.
    public class ExifTests
    {
        // big-endian bytes: ushort 2 bytes, int/uint 4 bytes, string ASCII, byte[] as is
        static byte[] Be(params object[] parts)
        {
            var b = new List<byte>();
            // Values of any other type are silently skipped, and an int literal becomes 4 bytes,
            // so 2-byte fields need a ushort cast.
            foreach (var p in parts)
                switch (p)
                {
                    case ushort s: b.Add((byte)(s >> 8)); b.Add((byte)s); break;
                    // BitConverter gives the host's byte order; reversing it yields big-endian on
                    // a little-endian host.
                    case int i: b.AddRange(BitConverter.GetBytes(i).Reverse()); break;
                    case uint u: b.AddRange(BitConverter.GetBytes(u).Reverse()); break;
                    case string t: b.AddRange(Encoding.ASCII.GetBytes(t)); break;
                    case byte[] a: b.AddRange(a); break;
                }
            return b.ToArray();
        }

        // SOI, APP1 "Exif" (IFD0: Make, Model, Exif IFD -> MakerNote "QVC" IFD -> capture mode 0x3000), EOI
        static byte[] Jpeg(string make, string model, ushort mode)
        {
            // The NUL terminators are counted in the ASCII lengths written into the entries.
            make += "\0"; model += "\0";
            // Offsets count from the TIFF header: 8 header bytes, 2 count bytes, 3 entries of 12
            // and a 4-byte next-IFD link make 50, where Make starts; the Exif IFD (2 + 12 + 4 = 18
            // bytes) puts the maker note at exif + 18.
            int exif = 50 + make.Length + model.Length, note = exif + 18;
            // The maker note entry is type 7 with length 24: "QVC\0" (4), a ushort (2), the entry
            // count (2), one 12-byte entry and a 4-byte next link.
            var tiff = Be("MM", (ushort)42, 8, (ushort)3,
                (ushort)0x10F, (ushort)2, make.Length, 50,
                (ushort)0x110, (ushort)2, model.Length, 50 + make.Length,
                (ushort)0x8769, (ushort)4, 1, exif, 0, make, model,
                (ushort)1, (ushort)0x927C, (ushort)7, 24, note, 0,
                "QVC\0", (ushort)0, (ushort)1, (ushort)0x3000, (ushort)3, 2, mode, (ushort)0, 0);
            // The APP1 length counts its own two bytes, the 6 bytes of "Exif\0\0" and the TIFF
            // block, hence tiff.Length + 8.
            return Be((ushort)0xFFD8, (ushort)0xFFE1, (ushort)(tiff.Length + 8), "Exif\0\0", tiff, (ushort)0xFFD9);
        }

        static byte[] Atom(string type, params object[] body)
        {
            var b = Be(body);
            // An atom's 4-byte big-endian size includes its own 8-byte size and type header.
            return Be(b.Length + 8, type, b);
        }

        static readonly DateTime Created = new DateTime(2024, 5, 6, 7, 8, 9);

        // QuickTime: ftyp "qt  ", moov (mvhd 12 s, trak (tkhd turned 90 degrees, mdia/hdlr video), udta/QVMI maker, model, doctor, patient)
        static byte[] Mov(string maker)
        {
            // The ftyp size 20 covers size, type, major brand, minor version 0 and one compatible
            // brand; mvhd stores creation seconds since the QuickTime epoch, time scale 600 and
            // duration 600 * 12, which is 12 seconds; the tkhd matrix after 40 other bytes has a =
            // 0, b = 1.0, c = -1.0, d = 0 in 16.16 fixed point, the 90 degree turn; QVMI holds
            // NUL-padded fields of 24, 12, 11 and 11 bytes.
            return Be(20, "ftypqt  ", 0, "qt  ", Atom("moov",
                Atom("mvhd", 0, (uint)(Created - new DateTime(1904, 1, 1)).TotalSeconds, 0, 600, 600 * 12),
                Atom("trak",
                    Atom("tkhd", new byte[0x28], 0, 0x10000, 0, -0x10000, 0, 0, 0, 0, 0x40000000),
                    Atom("mdia", Atom("hdlr", 0, "mhlrvide"))),
                Atom("udta", Atom("QVMI", maker.PadRight(24, '\0'), "DZ-D100".PadRight(12, '\0'), "D0001".PadRight(11, '\0'), "P00042".PadRight(11, '\0')))));
        }

        static ExifReader.ReadModelResult Read(byte[] bytes, string ext)
        {
            var path = Path.Combine(Path.GetTempPath(), "dziv-" + Guid.NewGuid().ToString("N") + ext);
            File.WriteAllBytes(path, bytes);
            // The finally block deletes the temporary file even when ReadModel throws.
            try { return new ExifReader().ReadModel(path); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReaderTakesModelAndCaptureModeOfADzJpeg()
        {
            var r = Read(Jpeg("DORDARIO COMPUTER CO.,LTD.", "DZ-D100", 0x1062), ".JPG");
            Assert.Equal(("DZ-D100", (ushort)0x1062), (r.model, r.capturemode));
        }

        [Fact]
        public void ReaderGivesOtherModelsNoCaptureModeAndOtherMakersNoModel()
        {
            var r = Read(Jpeg("DORDARIO COMPUTER CO.,LTD.", "DZ-X999", 0x1062), ".jpg");
            // A known maker with an unlisted model keeps the model but gets capture mode 0;
            // another maker gets an empty model even with a listed model name.
            Assert.Equal(("DZ-X999", (ushort)0), (r.model, r.capturemode));
            Assert.Equal("", Read(Jpeg("OTHER CAMERA CO.", "DZ-D100", 0x1062), ".JPG").model);
        }

        [Fact]
        public void ReaderTakesModelOfAMovie()
        {
            var r = Read(Mov("DORDARIO DIGITAL CAMERA"), ".MOV");
            // Movies carry no capture mode, so it reads as 0.
            Assert.Equal(("DZ-D100", (ushort)0), (r.model, r.capturemode));
        }

        [Fact]
        public void UtilsReadDateLengthOrientationModelAndIdsOfAMovie()
        {
            var info = ExifUtils.GetExifInfo(Mov("DORDARIO DIGITAL CAMERA"), ".MOV");
            Assert.True(info.IsMov && info.IsDordario);
            // Twelve seconds is the duration 7200 over the time scale 600; orientation 6 follows
            // from the rotated track matrix.
            Assert.Equal((Created, TimeSpan.FromSeconds(12), (ushort)6), (info.DateTimeOriginal.Value, info.RecordTime.Value, info.Orientation.Value));
            Assert.Equal(("DZ-D100", "D0001", "P00042"), (info.Model, info.DoctorID, info.PatientID));
        }

        [Fact]
        public void UtilsRemoveDoctorAndPatientIdsFromADzMovieOnly()
        {
            var data = Mov("DORDARIO DIGITAL CAMERA");
            // RemovePrivateExifData edits the array in place and reports whether it did;
            // afterwards both IDs read as empty while the model survives.
            Assert.True(ExifUtils.RemovePrivateExifData(data, ".mov"));
            var info = ExifUtils.GetExifInfo(data, ".mov");
            Assert.Equal(("DZ-D100", "", ""), (info.Model, info.DoctorID, info.PatientID));

            var other = Mov("OTHER DIGITAL CAMERA");
            Assert.False(ExifUtils.RemovePrivateExifData(other, ".mov"));
            // A movie from an unrecognised maker is left byte for byte as a fresh copy of it.
            Assert.Equal(Mov("OTHER DIGITAL CAMERA"), other);
        }

        [Fact]
        public void NormalizePixelLengthLeavesMoviesAlone()
        {
            var info = new VPicturesInformation { IsMovie = true, PixelLength = 0.05, PixelLengthNumerator = 1, PixelLengthDenominator = 20 };
            ExifUtils.NormalizePixelLength(info);
            // Movies keep their pixel length and its fraction unchanged.
            Assert.Equal((0.05, 1UL, 20UL), (info.PixelLength.Value, info.PixelLengthNumerator.Value, info.PixelLengthDenominator.Value));
        }

        [Fact]
        public void ReaderFaults()
        {
            var jpeg = Jpeg("DORDARIO COMPUTER CO.,LTD.", "DZ-D100", 0x1062);
            // An extension the reader does not handle yields null rather than an empty result.
            Assert.Null(Read(jpeg, ".png"));                                            // not a picture kind it reads
            Assert.Equal("", Read(Be((ushort)0xFFD8, (ushort)0xFFE0, (ushort)16, "JFIF\0\x01\x01\0\0\x01\0\x01\0\0", (ushort)0xFFD9), ".JPG").model);   // a JFIF JPEG without Exif
            Assert.Equal("", Read(jpeg.Take(60).ToArray(), ".JPG").model);             // cut inside the Exif data
            Assert.Equal("", Read(jpeg.Take(10).ToArray(), ".JPG").model);             // cut inside the header
            Assert.Equal("", Read(jpeg, ".MOV").model);                                 // not a QuickTime file
            Assert.Equal("", Read(Mov("DORDARIO DIGITAL CAMERA").Take(150).ToArray(), ".MOV").model);   // cut before the QVMI atom
            // A file that does not exist yields an empty model rather than an exception.
            Assert.Equal("", new ExifReader().ReadModel(Path.Combine(Path.GetTempPath(), "dziv-missing.JPG")).model);
        }

        [Fact]
        public void UtilsFaults()
        {
            var mov = Mov("DORDARIO DIGITAL CAMERA");
            var cut = mov.Take(100).ToArray();                                           // cut inside the trak atom
            // The extension chooses the parser: JPEG bytes named .mov are not taken as a movie.
            Assert.False(ExifUtils.GetExifInfo(Jpeg("DORDARIO COMPUTER CO.,LTD.", "DZ-D100", 0), ".mov").IsMov);
            Assert.False(ExifUtils.GetExifInfo(cut, ".mov").IsMov);
            // With an unknown extension an info object is still returned, but its Model stays
            // null.
            Assert.Null(ExifUtils.GetExifInfo(mov, ".txt").Model);
            Assert.False(ExifUtils.RemovePrivateExifData(cut, ".mov"));
            // Removal is refused for an unknown extension even on valid movie bytes.
            Assert.False(ExifUtils.RemovePrivateExifData(mov, ".txt"));
        }
    }
}
