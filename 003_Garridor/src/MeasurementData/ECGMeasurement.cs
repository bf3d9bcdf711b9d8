/*
 * Loads a 12-channel ECG recording from the ECG12REST_DATA block of a measurement file into
 * precisionData and can low-pass filter it with one of three ECGFilters coefficient sets. Each
 * frame in the file holds 12 little-endian 16-bit values, channel 0 first, which is the layout
 * Writer.ArrangeData produces; the loader spreads them into one short array per channel.
 * precisionData.write ends up as the number of frames actually read, and both filter methods
 * process only that many samples. ApplyFilter stores the filter result in place of the arrays,
 * while ApplyNonDestructiveFilter only returns it.
 */
using System;
using System.IO;
using EcgFilter;
namespace MeasurementData
{
    public class ECGMeasurement
    {

        /// <summary>
        /// Fixes the frame size at 24 bytes and the number of per-channel arrays allocated.
        /// </summary>
        public static readonly int NumberOfChannels = 12;

        public static readonly int AutoBufferSize = 10000;

        public static readonly int MaxBufferSize = 300000;

        private MeasurementFile measurementFile = new MeasurementFile();

        public class DataStorage
        {
            public void InitData(int numChannels, int length)
            {
                write = 0;
                data = new short [numChannels][];
                for (int i = 0; i < numChannels; ++i) {
                    data [i] = new short[length];
                }
            }

            public short[][] data;
            public int write;
        }

        public DataStorage precisionData = new DataStorage();

        public ECGMeasurement() 
        {
        }

        public ECGMeasurement(Stream dataStream)
        {
            LoadMeasurement(dataStream);
        }

        public ECGMeasurement(String filePath)
        {
            using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // Opens the file itself and loads through the Stream overload; the using declaration
            // closes the stream once the constructor returns.
            LoadMeasurement(stream);
        }

        /// <summary>
        /// Same reading as the Stream overload below, except that the measurement file is analysed
        /// by name.
        /// </summary>
        public void LoadMeasurement(String filename)
        {
            if (measurementFile.AnalyseMeasurementFile(filename))
            {
                MeasurementFile.Header header = measurementFile.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA);
                if (header == null || header.dataSize < 0)
                {
                    return;
                }
                byte[] buf = new byte[NumberOfChannels * 2];

                // Frames in the block, 24 bytes each: a 240000-byte block gives 240000 / 2 / 12 =
                // 10000 frames, and a partial trailing frame is ignored.
                int max_data_packets = header.dataSize / 2 / NumberOfChannels;
                // Existing arrays are reused when their length already matches the frame count, so
                // a second load of the same size overwrites them in place.
                if ((precisionData.data == null) || (precisionData.data[0].Length != max_data_packets))
                {
                    precisionData.InitData(NumberOfChannels, max_data_packets);
                }
                precisionData.write = 0;

                measurementFile.BeginReadMeasurementData(header);
                // Stops at the frame count or at the first failed read; either way, write is then
                // the number of valid frames.
                while (precisionData.write < max_data_packets)
                {
                    if (measurementFile.ReadMeasurementData(buf, 0, NumberOfChannels * 2) == false)
                    {
                        break;
                    }

                    int ch, i;
                    for (ch = 0, i = 0; ch < NumberOfChannels; ch++, i += 2)
                    {
                        precisionData.data[ch][precisionData.write] = (short)((buf[i + 0] & 0xFF));
                        precisionData.data[ch][precisionData.write] |= (short)((buf[i + 1] & 0xFF) << 8);
                    }

                    precisionData.write++;
                }
                measurementFile.EndReadMeasurementData();
            }
        }

        public void LoadMeasurement(Stream dataStream)
        {
            if (measurementFile.AnalyseMeasurementFile(dataStream))
            {
                MeasurementFile.Header header = measurementFile.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA);
                if (header == null || header.dataSize < 0)
                {
                    return;
                }
                byte[] buf = new byte[NumberOfChannels * 2];

                int max_data_packets = header.dataSize / 2 / NumberOfChannels;
                if ((precisionData.data == null) || (precisionData.data[0].Length != max_data_packets))
                {
                    precisionData.InitData(NumberOfChannels, max_data_packets);
                }
                precisionData.write = 0;

                measurementFile.BeginReadMeasurementData(header);
                while (precisionData.write < max_data_packets)
                {
                    if (measurementFile.ReadMeasurementData(buf, 0, NumberOfChannels * 2) == false)
                    {
                        break;
                    }

                    int ch, i;
                    for (ch = 0, i = 0; ch < NumberOfChannels; ch++, i += 2)
                    {
                        // Low byte first, then the high byte shifted up; the cast keeps its top
                        // bit as the sign, so bytes 38 FF give -200.
                        precisionData.data[ch][precisionData.write] = (short)((buf[i + 0] & 0xFF));
                        precisionData.data[ch][precisionData.write] |= (short)((buf[i + 1] & 0xFF) << 8);
                    }

                    precisionData.write++;
                }
                measurementFile.EndReadMeasurementData();
            }

        }

        /// <summary>
        /// Filter 0, or any value other than 25, 35 or 45, leaves the data untouched. Otherwise the
        /// chosen coefficient set runs over samples 0 to write and its result replaces
        /// precisionData.data. Nothing happens until a load has allocated the arrays.
        /// </summary>
        public void ApplyFilter(int filter)
        {
            if (precisionData.data == null)
            {
                return;
            }

            switch (filter)
            {
                case 0: break;
                case 25:
                    precisionData.data = ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_25);
                    break;
                case 35:
                    precisionData.data = ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_35);
                    break;
                case 45:
                    precisionData.data = ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_45);
                    break;
            }
        }

        // Aplies the given filter and returns a newly initialized short[][] with the filtered data.
        // This handler is used to avoid a permanent filter change.
        public short[][] ApplyNonDestructiveFilter(int filter)
        {
            if (precisionData.data == null)
            {
                return null;
            }

            // Unlike ApplyFilter, filter 0 and any unknown value give null rather than the stored
            // data.
            switch (filter)
            {
                case 25:
                    return ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_25);
                case 35:
                    return ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_35);
                case 45:
                    return ECGFilters.Filter(precisionData.data, 0, precisionData.write, ECGFilters.LOWPASS_COEF_45);
                default:
                    return null;
            }
        }
    }
}
