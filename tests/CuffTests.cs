/*
 * Checks that BPMeasurement and ABIMeasurement load an ABI4 file's unfiltered and filtered blocks
 * into per-cuff buffers, and that they leave those buffers empty when the blocks are absent. Test
 * files come from MesFile, which interleaves the four cuff channels sample by sample, so each
 * loader has to separate them again. Further tests pin the leg-over-arm index from both BPResult
 * types and how error flags suppress it. The last test shows how an error number splits into its
 * flags.
 */
using System;
using System.IO;
using System.Linq;
using AbpiMdApp;
using MeasurementData;
using Xunit;

namespace Tests
{
    public class CuffTests
    {
        /// <summary>
        /// Sample i of cuff c is c*100000 + i*33, so every value is distinct; for example, cuff 2
        /// sample 3 is 200099. The filtered set is multiplied by -7 (here -1400693), so mixing up
        /// the two blocks or losing a sign would show.
        /// </summary>
        static readonly int[][] Unfiltered = Cuffs(30, 1);
        static readonly int[][] Filtered = Cuffs(30, -7);

        static int[][] Cuffs(int n, int factor)
        {
            return Enumerable.Range(0, 4).Select(c => Enumerable.Range(0, n).Select(i => factor * (c * 100000 + i * 33)).ToArray()).ToArray();
        }

        static string Abi4File()
        {
            // The results block is 16 zero bytes; these tests only check the sample blocks.
            return MesFile.Write(
                (MeasurementFile.HEADER_ID_ABI4_DATA_UNFILTERED, MesFile.Frames(Unfiltered, BitConverter.GetBytes)),
                (MeasurementFile.HEADER_ID_ABI4_DATA_FILTERED, MesFile.Frames(Filtered, BitConverter.GetBytes)),
                (MeasurementFile.HEADER_ID_ABI4_RESULTS, new byte[16]));
        }

        static string EcgOnlyFile()
        {
            return MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, new byte[24]));
        }

        [Fact]
        public void EachCuffLoadsFromTheUnfilteredAndFilteredBlocks()
        {
            BPMeasurement bp = new BPMeasurement(File.OpenRead(Abi4File()), BPMeasurement.Type.ABI4);
            ABIMeasurement abi = new ABIMeasurement(File.OpenRead(Abi4File()), ABIMeasurement.Type.ABI4);

            // Take(30) because the unfiltered buffers can be longer than what was loaded; the
            // write and available counters, checked next, say how many samples are valid.
            Assert.Equal(Unfiltered, bp.none_filtered_data.Select(b => b.data.Take(30).ToArray()));
            Assert.Equal(Unfiltered, abi.none_filtered_data.Select(b => b.data.Take(30).ToArray()));
            Assert.All(bp.none_filtered_data, b => Assert.Equal((30, 30), (b.write, b.available)));
            Assert.All(abi.none_filtered_data, b => Assert.Equal((30, 30), (b.write, b.available)));
            // Filtered data is compared whole, so its arrays hold exactly the 30 loaded samples.
            Assert.Equal(Filtered, bp.filtered_data.Select(b => b.data));
            Assert.Equal(Filtered, abi.filtered_data.Select(b => b.data));
        }

        [Fact]
        public void FileWithoutTheTypesBlocksLeavesTheBuffersEmpty()
        {
            BPMeasurement bp = new BPMeasurement(File.OpenRead(EcgOnlyFile()), BPMeasurement.Type.ABI4);
            ABIMeasurement abi = new ABIMeasurement(File.OpenRead(EcgOnlyFile()), ABIMeasurement.Type.ABI4);

            Assert.Empty(bp.filtered_data);
            Assert.Empty(abi.filtered_data);
            // With no ABI4 blocks the filtered list is empty, while the unfiltered buffers still
            // exist but stay zeroed with nothing written.
            Assert.All(bp.none_filtered_data, b => Assert.True(b.write == 0 && b.data.All(v => v == 0)));
            Assert.All(abi.none_filtered_data, b => Assert.True(b.write == 0 && b.data.All(v => v == 0)));
        }

        [Fact]
        public void IndexIsLegOverArmUnlessAListedErrorFlagIsSet()
        {
            BPMeasurement.BPResult arm = new BPMeasurement.BPResult { sys = 100 };
            BPMeasurement.BPResult leg = new BPMeasurement.BPResult { sys = 120 };
            // With no error on either side, 120 / 100 gives 1.2 for both indices.
            Assert.Equal(1.2f, BPMeasurement.BPResult.getABIIndexFloat(arm, leg));
            Assert.Equal(1.2f, BPMeasurement.BPResult.getTBIIndexFloat(arm, leg));
            // E1 on the leg turns the numeric index into 0 and makes the string form the error
            // code instead of a ratio.
            leg.err = BPMeasurement.E1;
            Assert.Equal(0f, BPMeasurement.BPResult.getABIIndexFloat(arm, leg));
            Assert.Equal("E1", BPMeasurement.BPResult.getTBIIndexString(arm, leg));

            // E4 on the arm does not block ABIMeasurement's index, which still comes out 1.2, so
            // only some flags count.
            ABIMeasurement.BPResult abiArm = new ABIMeasurement.BPResult { sys = 100, err = ABIMeasurement.E4 };
            ABIMeasurement.BPResult abiLeg = new ABIMeasurement.BPResult { sys = 120 };
            Assert.Equal(1.2f, ABIMeasurement.BPResult.getABIIndexFloat(abiArm, abiLeg));
            // With E12 on the arm the numeric index drops to 0 and the string form reads "E1".
            abiArm.err = ABIMeasurement.E12;
            Assert.Equal(0f, ABIMeasurement.BPResult.getTBIIndexFloat(abiArm, abiLeg));
            Assert.Equal("E1", ABIMeasurement.BPResult.getABIIndexString(abiArm, abiLeg));
        }

        [Fact]
        public void ErrorNumbersSplitIntoTheirFlags()
        {
            // 5 is bits 1 and 4, so it splits into the first and third flags; GetErrorCode has no
            // single code for that combined value and returns "N/A".
            Assert.Equal("E1, E3", MeasurementErrorHelper.ErrorData.ErrorNumberToErrorString(5));
            Assert.Equal(new[] { MeasurementErrors.NoOscillations, MeasurementErrors.Underinflated }, MeasurementErrorHelper.ErrorData.ErrorNumberToErrorList(5));
            Assert.Equal("N/A", MeasurementErrorHelper.GetErrorCode((MeasurementErrors)5));
        }
    }
}
