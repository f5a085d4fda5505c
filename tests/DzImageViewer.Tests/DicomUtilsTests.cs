/*
 * Checks DicomUtils on a minimal JPEG that holds only the markers it reads: the 128-byte preamble
 * and DICM prefix, the JPEG baseline transfer syntax UID, Rows and Columns taken from SOF0, the
 * encapsulated pixel fragment at the end, patient name encoding per Specific Character Set, and
 * refusal of non-JPEG bytes and of movies.
 */
using System;
using System.Linq;
using System.Text;
using DORDARIO.DzIMAGE.DzImageViewer.ImageUtils;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using Xunit;

namespace DzImageViewer.Tests
{
    public class DicomUtilsTests
    {
        // SOI, SOF0 (rows 480, columns 640, 3 components), EOI: all that DicomUtils reads of a JPEG
        private static readonly byte[] Jpeg = {
            0xFF, 0xD8,
            0xFF, 0xC0, 0x00, 0x11, 0x08, 0x01, 0xE0, 0x02, 0x80, 0x03, 0x01, 0x22, 0x00, 0x02, 0x11, 0x01, 0x03, 0x11, 0x01,
            0xFF, 0xD9 };

        private static VPicturesInformation Item() => new VPicturesInformation {
            FilePhysicalName = "a.JPG", CaptureDate = new DateTime(2024, 5, 6, 7, 8, 9), FamilyName = "山田", FirstName = "太郎",
            PatientCode = "P001", GenderFlag = 1, BirthDate = new DateTime(1980, 1, 2), CameraModel = "DZ-D100" };

        /// <summary>
        /// Tries every start offset from 0 to data.Length - part.Length and compares the slice
        /// there.
        /// </summary>
        private static bool Contains(byte[] data, byte[] part) =>
            Enumerable.Range(0, data.Length - part.Length + 1).Any(i => data.Skip(i).Take(part.Length).SequenceEqual(part));

        [Fact]
        public void CreateDicomData_WritesPart10FileWithJpegFragment()
        {
            var dcm = DicomUtils.CreateDicomData(Item(), Jpeg, "");

            // A DICOM Part 10 file begins with a 128-byte zero preamble followed by the DICM
            // prefix.
            Assert.Equal(new byte[128], dcm.Take(128));
            Assert.Equal("DICM", Encoding.ASCII.GetString(dcm, 128, 4));
            // 1.2.840.10008.1.2.4.50 is the JPEG Baseline transfer syntax UID.
            Assert.True(Contains(dcm, Encoding.ASCII.GetBytes("1.2.840.10008.1.2.4.50")));
            // Explicit VR little-endian element: group 0028, element 0010, VR US, a 2-byte length
            // of 2, then the value low byte first.
            Assert.True(Contains(dcm, new byte[] { 0x28, 0, 0x10, 0, (byte)'U', (byte)'S', 2, 0, 0xE0, 0x01 }));   // Rows 480
            Assert.True(Contains(dcm, new byte[] { 0x28, 0, 0x11, 0, (byte)'U', (byte)'S', 2, 0, 0x80, 0x02 }));   // Columns 640
            // fragment item (odd-length JPEG padded to even), then sequence delimiter at the end
            var fragment = new byte[] { 0xFE, 0xFF, 0x00, 0xE0, 24, 0, 0, 0 }.Concat(Jpeg).Concat(new byte[] { 0 }).ToArray();
            // The sequence delimiter FFFE,E0DD with zero length must be the last 8 bytes, right
            // after the fragment.
            Assert.Equal(fragment.Concat(new byte[] { 0xFE, 0xFF, 0xDD, 0xE0, 0, 0, 0, 0 }), dcm.Skip(dcm.Length - fragment.Length - 8));
        }

        [Theory]
        [InlineData("ISO_IR 192", new byte[] { 0xE5, 0xB1, 0xB1, 0xE7, 0x94, 0xB0, (byte)'^', 0xE5, 0xA4, 0xAA, 0xE9, 0x83, 0x8E })]
        [InlineData("\\ISO 2022 IR 87", new byte[] { 0x1B, 0x24, 0x42, 0x3B, 0x33, 0x45, 0x44, 0x1B, 0x28, 0x42, (byte)'^', 0x1B, 0x24, 0x42, 0x42, 0x40, 0x4F, 0x3A, 0x1B, 0x28, 0x42 })]
        public void CreateDicomData_EncodesPatientNamePerCharacterSet(string scs, byte[] name)
        {
            var dcm = DicomUtils.CreateDicomData(Item(), Jpeg, scs);
            // Element values have even length; an odd-length name is padded with a space, whereas
            // the pixel fragment is padded with zero.
            var padded = name.Length % 2 == 0 ? name : name.Concat(new[] { (byte)' ' }).ToArray();
            // Tag 0010,0010 with VR PN and a 2-byte little-endian length; writing the length as
            // one byte and a zero holds because these names are under 256 bytes.
            var element = new byte[] { 0x10, 0, 0x10, 0, (byte)'P', (byte)'N', (byte)padded.Length, 0 }.Concat(padded).ToArray();

            Assert.True(Contains(dcm, element));
            // The character set string itself must appear in the output as well.
            Assert.True(Contains(dcm, Encoding.ASCII.GetBytes(scs)));
        }

        [Fact]
        public void CreateDicomData_RefusesBytesThatAreNotAJpeg()
        {
            Assert.Throws<DicomUtils.CreateDicomDataException>(() => DicomUtils.CreateDicomData(Item(), Encoding.ASCII.GetBytes("not a picture"), ""));
            // A JPEG with only SOI and EOI, lacking the SOF0 segment, is refused as well.
            Assert.Throws<DicomUtils.CreateDicomDataException>(() => DicomUtils.CreateDicomData(Item(), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, ""));
        }

        [Fact]
        public void CheckDicom_AcceptsStillJpegAndRefusesMovie()
        {
            Assert.True(DicomUtils.CheckDicom(Item()));
            var movie = Item(); movie.FilePhysicalName = "a.MOV"; movie.IsMovie = true;
            // A movie item is refused even though its other fields match the still that is
            // accepted.
            Assert.False(DicomUtils.CheckDicom(movie));
        }
    }
}
