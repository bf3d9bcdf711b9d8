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
            Assert.Equal(24, file.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA).dataSize);
            MeasurementFile.Header results = file.FindHeaderID(MeasurementFile.HEADER_ID_BP_RESULTS);
            Assert.Equal(8, results.dataSize);
            Assert.Null(file.FindHeaderID(MeasurementFile.HEADER_ID_ABI4_RESULTS));

            short[] data = new short[4];
            file.BeginReadMeasurementData(results);
            Assert.True(file.ReadMeasurementData(data, 0, 4));
            file.EndReadMeasurementData();
            Assert.Equal(new short[] { 1, -2, 300, -400 }, data);
        }

        [Fact]
        public void BrokenEndMarkerOrSizePastTheEndAnalysesToFalse()
        {
            byte[] good = File.ReadAllBytes(MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, new byte[24])));

            byte[] brokenMarker = (byte[])good.Clone();
            brokenMarker[56] ^= 0xFF;
            byte[] sizePastEnd = (byte[])good.Clone();
            BitConverter.GetBytes(25).CopyTo(sizePastEnd, 12);

            Assert.True(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(good)));
            Assert.False(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(brokenMarker)));
            Assert.False(new MeasurementFile().AnalyseMeasurementFile(new MemoryStream(sizePastEnd)));
        }
    }
}
