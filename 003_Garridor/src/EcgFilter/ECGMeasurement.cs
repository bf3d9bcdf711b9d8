using System;
using System.IO;
using System.Windows;

namespace EcgFilter
{
    /// <summary>
    /// Class to load and modify *.mes files.
    /// </summary>
    class ECGMeasurement
    {
        /// <summary>
        /// Each loaded stream is stored in this instance, and GetReadLimit reads its length from
        /// it.
        /// </summary>
        private MeasurementFile measurementFile = new MeasurementFile();

        public readonly static int NumberOfChannels = 12;
        /// <summary>
        /// Neither buffer size is read anywhere in this class.
        /// </summary>
        public readonly static int AutoBufferSize = 10000;
        public readonly static int MaxBufferSize = 300000;

        public DataStorage precisionData = new DataStorage();

        /// <summary>
        /// Holds raw ECG data.
        /// </summary>
        public class DataStorage
        {
            /// <summary>
            /// Indexed [channel][sample]; null until a measurement with a usable ECG header has
            /// been loaded.
            /// </summary>
            public short[][] data = null;
            /// <summary>
            /// Count of samples filled per channel, and the length handed to the filter.
            /// </summary>
            public int write = 0;

            /// <summary>
            /// Initialize dataStorage.
            /// </summary>
            /// <param name="numChannels">Number of ECG channels.</param>
            /// <param name="length">Number of samples per channel.</param>
            public void InitData(int numChannels, int length)
            {
                write = 0;
                data = new short[numChannels][];
                for (int ch = 0; ch < numChannels; ch++)
                {
                    data[ch] = new short[length];
                }
            }
        }

        /// <summary>
        /// ECGMeasurement default constructor.
        /// </summary>
        public ECGMeasurement()
        {
        }

        /// <summary>
        /// The stream is kept open after loading, because measurementFile holds on to it.
        /// </summary>
        public ECGMeasurement(Stream dataStream)
        {
            LoadMeasurement(dataStream);
        }

        public ECGMeasurement(string filePath)
        {
            // The file is only read, and is closed once it is loaded.
            using FileStream stream = File.OpenRead(filePath);
            LoadMeasurement(stream);
        }

        /// <summary>
        /// Loads measurement file and builds data storage.
        /// </summary>
        /// <param name="filename">File path to measurement file.</param>
        public void LoadMeasurement(string filename)
        {
            // This path overload opens the file a second time through AnalyseMeasurementFile and
            // leaves that handle open.
            if (measurementFile.AnalyseMeasurementFile(filename))
            {
                // This is null when the file has no 12-lead resting ECG header, and nothing is
                // loaded then.
                var header = measurementFile.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA);
                if (header == null)
                {
                    return;
                }
                byte[] b = new byte[NumberOfChannels * 2];

                int readLimit = GetReadLimit(header);

                // Storage of the same length is reused, and filling starts again at its start.
                if (precisionData.data == null || precisionData.data[0].Length != readLimit)
                {
                    precisionData.InitData(NumberOfChannels, readLimit);
                }
                precisionData.write = 0;

                measurementFile.BeginReadMeasurementData(header);
                while (precisionData.write < readLimit)
                {
                    // One frame holds one little-endian 16-bit sample for each of the 12 channels,
                    // 24 bytes in all; a short read ends the loop.
                    if (measurementFile.ReadMeasurementData(b, 0, NumberOfChannels * 2))
                    {
                        for (int ch = 0, j = 0; ch < NumberOfChannels; ch++, j += 2)
                        {
                            // Example: the bytes 0x34, 0x12 give 0x1234, and 0xFF, 0xFF give -1
                            // after the cast.
                            precisionData.data[ch][precisionData.write] = (short)((b[j] & 0xFF) | (b[j + 1] & 0xFF) << 8);
                        }
                        precisionData.write++;

                    }
                    else
                    {
                        break;
                    }
                }

                measurementFile.EndReadMeasurementData();
                

            }
        }

        /// <summary>
        /// Loads measurement file and builds data storage.
        /// </summary>
        /// <param name="dataStream">Stream of the measurement file.</param>
        public void LoadMeasurement(Stream dataStream)
        {
            if (measurementFile.AnalyseMeasurementFile(dataStream))
            {
                var header = measurementFile.FindHeaderID(MeasurementFile.HEADER_ID_ECG12REST_DATA);
                if (header == null)
                {
                    return;
                }
                byte[] b = new byte[NumberOfChannels * 2];

                int readLimit = GetReadLimit(header);

                if (precisionData.data == null || precisionData.data[0].Length != readLimit)
                {
                    precisionData.InitData(NumberOfChannels, readLimit);
                }
                precisionData.write = 0;

                measurementFile.BeginReadMeasurementData(header);
                while (precisionData.write < readLimit)
                {
                    if (measurementFile.ReadMeasurementData(b, 0, NumberOfChannels * 2))
                    {
                        for (int ch = 0, j = 0; ch < NumberOfChannels; ch++, j += 2)
                        {
                            precisionData.data[ch][precisionData.write] = (short)((b[j] & 0xFF) | (b[j + 1] & 0xFF) << 8);
                        }
                        precisionData.write++;

                    }
                    else
                    {
                        break;
                    }
                }

                measurementFile.EndReadMeasurementData();
                
            }
        }

        /// <summary>
        /// Number of samples per channel that the header's data block can supply from the file.
        /// </summary>
        private int GetReadLimit(MeasurementFile.Header header)
        {
            // Bytes actually present after the header; a block header that claims more than the
            // file holds is cut down to this.
            long available = measurementFile.getMeasurementFile().Length - header.position - MeasurementFile.Header.HEADER_SIZE;
            long dataSize = Math.Min((long)header.dataSize, Math.Max(0L, available));
            // Example: a block of 2400 bytes gives 2400 / 2 / 12 = 100 samples per channel.
            return (int)((dataSize / 2) / NumberOfChannels);
        }

        /// <summary>
        /// Applies filter on precision data in data storage.
        /// </summary>
        /// <param name="filter">Lowpass filter to apply. May be 25, 35 or 45.</param>
        public void ApplyFilter(int filter)
        {
            // Any filter value other than 25, 35 or 45 is ignored and leaves the data unchanged.
            if (precisionData.data == null)
            {
                return;
            }

            switch (filter)
            {
                case 25:
                    // This replaces the channel arrays with output of the same length; the first
                    // tapSize samples become zero and write stays the same.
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

        /// <summary>
        /// Applies filter on a new created array report other than the one written in measurement
        /// </summary>
        public short[][] ApplyNonDestructiveFilter(int filter)
        {
            if (precisionData.data == null)
            {
                return null;
            }

            switch (filter)
            {
                case 25:
                    // Each call builds fresh arrays, and the stored data is left as it is.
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
