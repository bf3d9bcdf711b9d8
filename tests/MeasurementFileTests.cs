/*
 * Round-trips measurement files through two MeasurementFile classes, one in MeasurementData and
 * one in EcgFilter. Blocks are written as data followed by header, analysed back, looked up by
 * header ID and read as shorts. Reading goes BeginReadMeasurementData, then ReadMeasurementData,
 * then EndReadMeasurementData, and a read past the end of a block's data returns false. The last
 * test corrupts a good file to show that analysis rejects it.
 */
using System;
using System.IO;
using MeasurementData;
using Xunit;

namespace Tests
{
    public class MeasurementFileTests
    {
        [Fact]
        public void WrittenFileAnalysesBackWithItsHeadersAndData()
        {
            string path = MesFile.Write(
                (MeasurementFile.HEADER_ID_ECG12REST_DATA, new byte[24]),
                (MeasurementFile.HEADER_ID_BP_RESULTS, MesFile.Frames(new[] { new short[] { 1, -2, 300, -400 } }, BitConverter.GetBytes)));

            MeasurementFile file = new MeasurementFile();
            Assert.True(file.AnalyseMeasurementFile(path));
            // dataSize counts bytes: the ECG block is 24 zero bytes, and the results block is 4
            // shorts, which is 8 bytes.
            Assert.Equal(24, file.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA).dataSize);
            MeasurementFile.Header results = file.FindHeaderID(MeasurementFile.HEADER_ID_BP_RESULTS);
            Assert.Equal(8, results.dataSize);
            // An ID that is not in the file gives null, not an exception.
            Assert.Null(file.FindHeaderID(MeasurementFile.HEADER_ID_ABI4_RESULTS));

            short[] data = new short[4];
            file.BeginReadMeasurementData(results);
            // Four shorts use up all 8 bytes, so the next one-short read fails.
            Assert.True(file.ReadMeasurementData(data, 0, 4));
            Assert.False(file.ReadMeasurementData(new short[1], 0, 1));
            file.EndReadMeasurementData();
            Assert.Equal(new short[] { 1, -2, 300, -400 }, data);
        }

        [Fact]
        public void EcgFilterFileWritesChunkedBlocksBackToBackAndReadsThemBack()
        {
            string path = MesFile.TempPath();
            EcgFilter.MeasurementFile file = new EcgFilter.MeasurementFile();
            file.CreateMeasurementFile(path, 1, 0);
            // Each 4-byte block is written in two 2-byte chunks before its header, in the same
            // order as MesFile.Write.
            foreach ((int id, byte[] data) in new[] { (256, new byte[] { 1, 2, 3, 4 }), (514, new byte[] { 5, 6, 7, 8 }) })
            {
                EcgFilter.MeasurementFile.Header header = file.GetNewHeader(id, 1);
                Assert.True(file.BeginFileContents(header));
                file.WriteFileContents(header, data, 0, 2);
                file.WriteFileContents(header, data, 2, 2);
                file.WriteFileHeader(header);
            }
            file.Close();

            EcgFilter.MeasurementFile read = new EcgFilter.MeasurementFile();
            // This class analyses from a stream, here an in-memory copy of the file.
            Assert.True(read.AnalyseMeasurementFile(new MemoryStream(File.ReadAllBytes(path))));
            short[] samples = new short[2];
            read.BeginReadMeasurementData(read.FindHeaderID(256));
            Assert.True(read.ReadMeasurementData(samples, 0, 2));
            // Bytes 1 and 2 read little-endian give 0x0201, and bytes 3 and 4 give 0x0403.
            Assert.Equal(new short[] { 0x0201, 0x0403 }, samples);
            read.BeginReadMeasurementData(read.FindHeaderID(514));
            Assert.True(read.ReadMeasurementData(samples, 0, 2));
            Assert.Equal(new short[] { 0x0605, 0x0807 }, samples);
            // The second block is used up after two shorts, so one more read fails.
            Assert.False(read.ReadMeasurementData(samples, 0, 1));
        }

        [Fact]
        public void BrokenEndMarkerOrSizePastTheEndAnalysesToFalse()
        {
            byte[] good = File.ReadAllBytes(MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, new byte[24])));

            byte[] brokenMarker = (byte[])good.Clone();
            // Flipping byte 56 corrupts the end marker that analysis checks.
            brokenMarker[56] ^= 0xFF;
            byte[] sizePastEnd = (byte[])good.Clone();
            // The four bytes at offset 12 are overwritten with 25, a size one past the 24 bytes
            // the block holds.
            BitConverter.GetBytes(25).CopyTo(sizePastEnd, 12);

            Assert.True(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(good)));
            Assert.False(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(brokenMarker)));
            Assert.False(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(sizePastEnd)));
        }
    }
}
