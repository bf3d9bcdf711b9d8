/*
 * Covers ECGMeasurement loading a twelve-lead rest block, its destructive and non-destructive
 * low-pass filtering, the ECGFilters.Filter routine itself, and the command-line tool's
 * Program.Main, which writes a filtered file. Input files come from MesFile, with each lead sample
 * turned into bytes by BitConverter and interleaved frame by frame. Expected results are computed
 * by calling ECGFilters.Filter directly on the original leads.
 */
using System;
using System.Linq;
using EcgFilter;
using MeasurementData;
using MeasurementFile = MeasurementData.MeasurementFile;
using Xunit;

namespace Tests
{
    public class EcgTests
    {
        [Fact]
        public void TwelveLeadBlockLoadsAsLittleEndianSamplesInChannelOrder()
        {
            short[][] leads = MesFile.Leads(50);
            // Frames groups the 12 leads' samples for one instant, so 50 samples per lead make 50
            // frames of 12 shorts.
            string path = MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, MesFile.Frames(leads, BitConverter.GetBytes)));

            ECGMeasurement ecg = new ECGMeasurement(path);

            // write counts loaded frames, one per sample index, not bytes.
            Assert.Equal(50, ecg.precisionData.write);
            Assert.Equal(leads, ecg.precisionData.data);
        }

        [Fact]
        public void ApplyFilterReplacesTheDataWithTheFilterOutputForKnownFiltersOnly()
        {
            short[][] leads = MesFile.Leads(400);
            string path = MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, MesFile.Frames(leads, BitConverter.GetBytes)));
            (int filter, int[] coeff)[] filters =
            {
                (25, ECGFilters.LOWPASS_COEF_25), (35, ECGFilters.LOWPASS_COEF_35), (45, ECGFilters.LOWPASS_COEF_45)
            };

            // Each filter gets a fresh measurement because ApplyFilter overwrites precisionData;
            // reusing one would filter data that is already filtered.
            foreach ((int filter, int[] coeff) in filters)
            {
                ECGMeasurement ecg = new ECGMeasurement(path);
                ecg.ApplyFilter(filter);
                Assert.Equal(ECGFilters.Filter(leads, 0, 400, coeff), ecg.precisionData.data);
            }

            ECGMeasurement unfiltered = new ECGMeasurement(path);
            // 30 has no coefficient table, so the data stays exactly as loaded.
            unfiltered.ApplyFilter(30);
            Assert.Equal(leads, unfiltered.precisionData.data);
        }

        [Fact]
        public void ApplyNonDestructiveFilterReturnsFilteredArraysAndKeepsTheData()
        {
            short[][] leads = MesFile.Leads(400);
            ECGMeasurement ecg = new ECGMeasurement(MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, MesFile.Frames(leads, BitConverter.GetBytes))));

            Assert.Equal(ECGFilters.Filter(leads, 0, 400, ECGFilters.LOWPASS_COEF_35), ecg.ApplyNonDestructiveFilter(35));
            // An unknown cutoff returns null rather than the unfiltered data.
            Assert.Null(ecg.ApplyNonDestructiveFilter(30));
            Assert.Equal(leads, ecg.precisionData.data);
        }

        [Fact]
        public void FilterTurnsAnImpulseIntoTheCoefficientsShiftedRightBy31()
        {
            int[] coeff = ECGFilters.LOWPASS_COEF_45;
            int at = coeff.Length;
            // An amplitude of 2^14 fits in a short, and the long cast keeps c * amplitude from
            // overflowing int before the 31-bit shift.
            const short amplitude = 1 << 14;
            short[] impulse = new short[3 * coeff.Length];
            // The impulse sits one tap length in, so the 3 × taps buffer has a full tap window
            // before and after it.
            impulse[at] = amplitude;

            short[] output = ECGFilters.Filter(new[] { impulse }, 0, impulse.Length, coeff)[0];

            short[] expected = coeff.Select(c => (short)(((long)c * amplitude) >> 31)).ToArray();
            // Output at at + k equals the scaled coeff[k], so the response starts at the impulse
            // in coefficient order and is zero everywhere else.
            Assert.Equal(expected, output.Skip(at).Take(coeff.Length));
            Assert.All(output.Take(at).Concat(output.Skip(at + coeff.Length)), sample => Assert.Equal(0, sample));
        }

        [Fact]
        public void FilterLeavesTheOutputsBeforeTheFirstFullTapWindowZero()
        {
            int[] coeff = ECGFilters.LOWPASS_COEF_25;
            short[] constant = Enumerable.Repeat((short)1000, 2 * coeff.Length).ToArray();

            short[] output = ECGFilters.Filter(new[] { constant }, 0, constant.Length, coeff)[0];

            // Even with a constant input of 1000, the first coeff.Length outputs stay 0, and index
            // coeff.Length is the first non-zero output.
            Assert.All(output.Take(coeff.Length), sample => Assert.Equal(0, sample));
            Assert.NotEqual(0, output[coeff.Length]);
        }

        [Fact]
        public void EcgFilterToolWritesTheFilteredEcgBlock()
        {
            short[][] leads = MesFile.Leads(400);
            string input = MesFile.Write((MeasurementFile.HEADER_ID_ECG12REST_DATA, MesFile.Frames(leads, BitConverter.GetBytes)));
            string output = MesFile.TempPath();

            // The arguments are input path, cutoff and output path; 0 means success.
            Assert.Equal(0, Program.Main(new[] { input, "25", output }));

            ECGMeasurement written = new ECGMeasurement(output);
            Assert.Equal(ECGFilters.Filter(leads, 0, 400, ECGFilters.LOWPASS_COEF_25), written.precisionData.data);
        }

        [Fact]
        public void EcgFilterToolExitsWithOneOnAWrongArgumentCountOrAFileWithoutAnEcgBlock()
        {
            // Two arguments instead of three gives exit code 1.
            Assert.Equal(1, Program.Main(new[] { "in.mes", "25" }));
            // A file holding only a BP results block has no ECG block to filter, which also gives
            // 1.
            string input = MesFile.Write((MeasurementFile.HEADER_ID_BP_RESULTS, new byte[8]));
            Assert.Equal(1, Program.Main(new[] { input, "25", MesFile.TempPath() }));
        }
    }
}
