/*
 * Loads a recorded cuff measurement from a block-structured stream into per-cuff sample buffers,
 * and computes leg-to-arm systolic ratios from per-cuff results. A measurement Type fixes the cuff
 * count and the base header ID. The constructors create one unfiltered buffer, calibration record
 * and intermediate buffer per cuff, then call LoadMeasurement. LoadMeasurement has MeasurementFile
 * index the stream's blocks, reads the unfiltered block into fixed-size buffers, then reads the
 * filtered block into buffers sized from its header. BPResult carries one cuff's pressures and an
 * error bitmask built from the E flags, which the index methods check before dividing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MeasurementData
{
    public class ABIMeasurement
    {
        // Constants
        static readonly string TAG = "CuffMeasurement";
        static readonly int MEAS_PREINFLATION = 1;
        static readonly int MEAS_INFLATION = 2;
        static readonly int MEAS_EQUALISATION = 3;
        static readonly int MEAS_DEFLATION = 4;

        /// <summary>
        /// Sets the length of lastPacketNumber, one slot per cuff.
        /// </summary>
        static readonly int MAX_CUFFS = 4;
        /// <summary>
        /// Capacity, in samples, of each per-cuff unfiltered buffer; when loading, a longer
        /// recording wraps and overwrites from index 0.
        /// </summary>
        static readonly int NONE_FILTERED_BUFFER_SIZE = 40000;
        static readonly int FILTERED_BUFFER_SIZE = 40000;
        static readonly int INTERMEDIATE_BUFFER_SIZE = 500;

        /// <summary>
        /// Passed to Type.getHeaderId, which adds 0, 1 or 2 to a type's base header ID to select
        /// the filtered, unfiltered or results block.
        /// </summary>
        public const int DATA_TYPE_FILTERED = 1;
        public const int DATA_TYPE_UNFILTERED = 2;
        public const int DATA_TYPE_RESULTS = 3;

        /// <summary>
        /// Length of the two sample arrays in CuffPacket.
        /// </summary>
        public const int PACKET_SAMPLES = 25;

        /// <summary>
        /// Cuff roles, of the kind stored in BPResult.role.
        /// </summary>
        public const int LEFT_ARM = 0;
        public const int RIGHT_ARM = 1;
        public const int LEFT_LEG = 2;
        public const int RIGHT_LEG = 3;

        /// <summary>
        /// Each error is its own bit, so several can be OR'ed into one BPResult.err and tested with
        /// a mask.
        /// </summary>
        public static readonly int E1 = 1 << 0;
        public static readonly int E2 = 1 << 1;
        public static readonly int E3 = 1 << 2;
        public static readonly int E4 = 1 << 3;
        public static readonly int E5 = 1 << 4;
        public static readonly int E6 = 1 << 5;
        public static readonly int E7 = 1 << 6;
        public static readonly int E8 = 1 << 7;
        public static readonly int E9 = 1 << 8;
        public static readonly int E10 = 1 << 9;
        public static readonly int E11 = 1 << 10;
        public static readonly int E12 = 1 << 11;

        /// <summary>
        /// Each mask is the four shared codes E1, E2, E3 and E11 plus one value-specific code.
        /// Example: systolic is 1 + 2 + 4 + 1024 + 128 = 1159. Diastolic swaps 128 for 256 (1287),
        /// mean swaps it for 512 (1543) and heart rate for 8 (1039).
        /// </summary>
        public static readonly int ERROR_SYSTOLIC_CODES = E2 | E1 | E3 | E11 | E8;
        public static readonly int ERROR_DIASTOLIC_CODES = E2 | E1 | E3 | E11 | E9;
        public static readonly int ERROR_MAP_CODES = E2 | E1 | E3 | E11 | E10;
        public static readonly int ERROR_HR_CODES = E2 | E1 | E3 | E11 | E4;

        // Local variables
        readonly string mainUnitSerial;
        readonly int selectedCuffRole;
        /// <summary>
        /// Holds the block index of the stream being loaded; LoadMeasurement does all its reading
        /// through it.
        /// </summary>
        MeasurementFile measurementFile = new MeasurementFile();

        /// <summary>
        /// Describes one measurement kind: an ID, the header ID of its filtered block, and the
        /// number of cuffs recorded in it.
        /// </summary>
        public class Type
        {
            private readonly int id;
            private readonly int headerId;
            private readonly int cuffCount;
            private readonly string name;

            /// <summary>
            /// Maps IDs 1 to 6 to the shared instances below; any other number falls back to BP.
            /// </summary>
            public static Type GetType(int i) { switch (i) { case 1: return BP; case 2: return BPDUAL; case 3: return ABI3; case 4: return ABI4; case 5: return TBI3; case 6: return TBI4; default: return BP; } }

            public Type(int id, int headerId, int cuffCount, string name)
            {
                this.id = id;
                this.headerId = headerId;
                this.cuffCount = cuffCount;
                this.name = name;
            }

            public int getId() { return id; }

            /// <summary>
            /// Adds an offset for the data type to the base header ID. Example: ABI4 has base 521,
            /// so DATA_TYPE_UNFILTERED gives 522 and DATA_TYPE_RESULTS gives 523. An unknown data
            /// type adds 0 and so selects the filtered block.
            /// </summary>
            public int getHeaderId(int dataTypeID)
            {

                int OffsetForDataTypeID = 0;

                switch (dataTypeID)
                {
                    case ABIMeasurement.DATA_TYPE_FILTERED: OffsetForDataTypeID = 0; break;
                    case ABIMeasurement.DATA_TYPE_UNFILTERED: OffsetForDataTypeID = 1; break;
                    case ABIMeasurement.DATA_TYPE_RESULTS: OffsetForDataTypeID = 2; break;
                }

                return headerId + OffsetForDataTypeID;
            }
            public int getCuffCount() { return cuffCount; }
            public string getName() { return name; }


            /// <summary>
            /// Base IDs are the filtered-data header IDs. Cuff counts set how many per-cuff entries
            /// are created and how wide each frame is when loading.
            /// </summary>
            public static readonly Type BP = new Type(1, MeasurementFile.HEADER_ID_BP_DATA_FILTERED, 1, "BP");
            public static readonly Type BPDUAL = new Type(2, MeasurementFile.HEADER_ID_BP_DUAL_DATA_FILTERED, 2, "BPDUAL");
            public static readonly Type ABI3 = new Type(3, MeasurementFile.HEADER_ID_ABI3_DATA_FILTERED, 3, "ABI3");
            public static readonly Type ABI4 = new Type(4, MeasurementFile.HEADER_ID_ABI4_DATA_FILTERED, 4, "ABI4");
            public static readonly Type TBI3 = new Type(5, MeasurementFile.HEADER_ID_TBI3_DATA_FILTERED, 3, "TBI3");
            public static readonly Type TBI4 = new Type(6, MeasurementFile.HEADER_ID_TBI4_DATA_FILTERED, 4, "TBI4");

        }

        /// <summary>
        /// One cuff's result; err is a bitmask of the E flags above.
        /// </summary>
        public class BPResult
        {
            public float sys;
            public float dia;
            public float max;
            public float amp;
            public float hr;

            public int maxIdx;
            public int err;
            public int deflationStartIndex;
            public int role;

            public BPResult() { }
            public BPResult(float sys, float dia, float max, float amp, float hr, int maxIdx, int err, int deflationStartIndex, int role) { this.sys = sys; this.dia = dia; this.max = max; this.amp = amp; this.hr = hr; this.maxIdx = maxIdx; this.err = err; this.deflationStartIndex = deflationStartIndex;  this.role = role; }

            /// <summary>
            /// Returns 0 when any rejecting flag is set, otherwise leg systolic over arm systolic.
            /// The flags checked differ by cuff: the arm is rejected on E2, E3, E5, E6, E8, E11 or
            /// E12, and the leg on E1, E2, E3, E5, E8 or E11. Example: leg.sys 130 and arm.sys 100
            /// with no flags give 1.3.
            /// </summary>
            public static float getABIIndexFloat(BPResult arm, BPResult leg)
            {
                    if ((arm.err & ABIMeasurement.E2) != 0 ||
                        (leg.err & ABIMeasurement.E2) != 0 ||
                        (arm.err & ABIMeasurement.E3) != 0 ||
                        (leg.err & ABIMeasurement.E1) != 0 ||
                        (arm.err & ABIMeasurement.E11) != 0 ||
                        (leg.err & ABIMeasurement.E3) != 0 ||
                        (arm.err & ABIMeasurement.E5) != 0 ||
                        (leg.err & ABIMeasurement.E5) != 0 ||
                        (arm.err & ABIMeasurement.E8) != 0 ||
                        (leg.err & ABIMeasurement.E8) != 0 ||
                        (leg.err & ABIMeasurement.E11) != 0 ||
                        (arm.err & ABIMeasurement.E12) != 0 ||
                        (arm.err & ABIMeasurement.E6) != 0)
                        return 0.0f;

                return leg.sys / arm.sys;
            }


            /// <summary>
            /// Calculate Toe-Brachial Index
            /// </summary>
            /// <param name="arm">Arm Measurement</param>
            /// <param name="leg">Leg Measurement</param>
            /// <returns>Toe-Brachial Index if measurement successful otherwise 0.0</returns>
            public static float getTBIIndexFloat(BPResult arm, BPResult leg)
            {
                // Same rejection rules and the same ratio as getABIIndexFloat.
                if ((arm.err & ABIMeasurement.E2) != 0 ||
                    (leg.err & ABIMeasurement.E2) != 0 ||
                    (arm.err & ABIMeasurement.E3) != 0 ||
                    (leg.err & ABIMeasurement.E1) != 0 ||
                    (arm.err & ABIMeasurement.E11) != 0 ||
                    (leg.err & ABIMeasurement.E3) != 0 ||
                    (arm.err & ABIMeasurement.E5) != 0 ||
                    (leg.err & ABIMeasurement.E5) != 0 ||
                    (arm.err & ABIMeasurement.E8) != 0 ||
                    (leg.err & ABIMeasurement.E8) != 0 ||
                    (leg.err & ABIMeasurement.E11) != 0 ||
                    (arm.err & ABIMeasurement.E12) != 0 ||
                    (arm.err & ABIMeasurement.E6) != 0)
                    return 0.0f;

                return leg.sys / arm.sys;
            }


            /// <summary>
            /// An index of 0 becomes the text "E1", whether it comes from a rejected measurement or
            /// from a leg systolic of 0. Other values are formatted by Convert.ToString, which uses
            /// the current culture's decimal separator, so 1.3 may appear as "1,3".
            /// </summary>
            public static string getABIIndexString(BPResult arm, BPResult leg)
            {
                float index = getABIIndexFloat(arm, leg);
                if (index == 0.0f)
                    return "E1";
                else
                    return Convert.ToString(index);
            }

            /// <summary>
            /// Same conversion as getABIIndexString, applied to the getTBIIndexFloat value.
            /// </summary>
            public static string getTBIIndexString(BPResult arm, BPResult leg)
            {
                float index = getTBIIndexFloat(arm, leg);
                if (index == 0.0f)
                    return "E1";
                else
                    return Convert.ToString(index);
            }
        }

        public class CaliData {
            public int adc0;
            public int adc100;
            public int adc200;
            public int adc300;
        }

        /// <summary>
        /// Per-cuff sample store. LoadMeasurement fills data from index 0, moves write forward,
        /// wraps it to 0 at size, and then sets available to the count of valid samples.
        /// </summary>
        public class StorageBuffer {
            public int[] data;
            public int size;
            public int write;
            public int read;
            public int available;
            public int inflationStartIndex;
            public int deflationStartIndex;
            public int decimate;
            public int decimateCounter;
            public StorageBuffer(int size) { data = new int[size]; this.size = size; }
        }

        public class CuffPacket
        {
            readonly int packetNumber;
            readonly short statusData;
            readonly short pressureData;
            readonly short crc;
            readonly int[] relativePressure = new int[PACKET_SAMPLES];
            readonly int[] filteredPressure = new int[PACKET_SAMPLES];
        }

        /// <summary>
        /// Holds numChannels parallel arrays of 16-bit samples that share one write index.
        /// </summary>
        public class DataStorage{
          public short[][] data;
          public int write;

          /// <summary>
          /// Replaces any earlier arrays, so previous data is dropped, and resets write to 0.
          /// </summary>
          public void InitData(int numChannels, int length) { 
              write = 0;
              data = new short[numChannels][];
              for(int i = 0; i < numChannels; i++)
                  data[i] = new short[length];          
          }
      }
      /// <summary>
      /// One slot per possible cuff, whatever the measurement type's cuff count.
      /// </summary>
      readonly int[] lastPacketNumber = new int[MAX_CUFFS];

        readonly CuffPacket lastCuffPacket = new CuffPacket();

        public DataStorage precisionData = new DataStorage();
        public BPResult lastBPResults = new BPResult();
        public List<BPResult> cuffResults = new List<BPResult>();

        public List<CaliData> caliData = new List<CaliData>();

        /// <summary>
        /// One entry per cuff, in channel order. The constructors add the unfiltered entries, and
        /// LoadMeasurement creates or replaces the filtered ones.
        /// </summary>
        public List<StorageBuffer> none_filtered_data = new List<StorageBuffer>();
        public List<StorageBuffer> filtered_data = new List<StorageBuffer>();
        public List<StorageBuffer> intermediate_buffer = new List<StorageBuffer>();

        /// <summary>
        /// Leaves the per-cuff lists empty. LoadMeasurement needs at least as many unfiltered
        /// buffers as the type has cuffs, which the other two constructors add first.
        /// </summary>
        public ABIMeasurement() { }

        /// <summary>
        /// The caller's stream is not disposed here. However, a load that reaches the end calls
        /// EndReadMeasurementData, which closes the BufferedStream wrapping this stream and, with
        /// it, the stream itself.
        /// </summary>
        public ABIMeasurement(Stream dataStream, Type MeasurementType) {
            for (int i = 0; i < MeasurementType.getCuffCount(); i++)
            {
                none_filtered_data.Add(new StorageBuffer(NONE_FILTERED_BUFFER_SIZE));
                caliData.Add(new CaliData());
                StorageBuffer intermBuffer = new StorageBuffer(INTERMEDIATE_BUFFER_SIZE);
                intermBuffer.decimate = 0;
                intermediate_buffer.Add(intermBuffer);
            }
            LoadMeasurement(dataStream, MeasurementType); }

        public ABIMeasurement(string filePath, Type MeasurementType) {
            for (int i = 0; i < MeasurementType.getCuffCount(); i++)
            {
                none_filtered_data.Add(new StorageBuffer(NONE_FILTERED_BUFFER_SIZE));
                caliData.Add(new CaliData());
                StorageBuffer intermBuffer = new StorageBuffer(INTERMEDIATE_BUFFER_SIZE);
                intermBuffer.decimate = 0;
                intermediate_buffer.Add(intermBuffer);
            }
            // The file is only read, and is closed once it is loaded.
            using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            LoadMeasurement(stream, MeasurementType); }

        /// <summary>
        /// Returns without error if the stream has no valid block or either data block is missing;
        /// whatever was already loaded stays in the buffers. Otherwise it reads the unfiltered
        /// block, then the filtered block, each as frames holding one little-endian 32-bit sample
        /// per cuff.
        /// </summary>
        public void LoadMeasurement(Stream file, Type MeasurementType)
        {
            if (measurementFile.AnalyseMeasurementFile(file))
            {
                int channelCount = MeasurementType.getCuffCount();
                // One frame holds one int per cuff, so with three cuffs each read takes 12 bytes;
                // the same array serves both passes.
                byte[] rawData = new byte[channelCount * sizeof(int)];
                MeasurementFile.Header headerUnfiltered;

                if ((headerUnfiltered = measurementFile.FindHeaderID(MeasurementType.getHeaderId(DATA_TYPE_UNFILTERED))) == null)
                    return;

                StorageBuffer[] bufNoneFiltered = new StorageBuffer[none_filtered_data.Count];
                for (int i = 0; i < none_filtered_data.Count; i++)
                {
                    bufNoneFiltered[i] = none_filtered_data[i];
                    bufNoneFiltered[i].write = 0;
                }

                // Converts bytes to ints, then splits them evenly across cuffs. Example: a
                // 48000-byte block with 3 cuffs holds 12000 ints, 4000 per cuff.
                int dataSizePerChannel = (headerUnfiltered.dataSize / 4) / channelCount;
                int framesRead = 0;


                // Positions the read just past the block's 60-byte header.
                measurementFile.BeginReadMeasurementData(headerUnfiltered);
                while (framesRead < dataSizePerChannel)
                {
                    // A short read ends the pass early; the buffers keep what was read so far.
                    if (!measurementFile.ReadMeasurementData(rawData, 0, sizeof(int) * channelCount)) break;

                    int channel = 0;
                    int index = 0;
                    while (channel < channelCount)
                    {
                        // Assembles the four bytes little-endian. Example: bytes 10 27 00 00 hex
                        // give 0x2710, which is 10000.
                        bufNoneFiltered[channel].data[bufNoneFiltered[channel].write] = (rawData[index + 0] & 0xFF) | (rawData[index + 1] & 0xFF) << 8 | (rawData[index + 2] & 0xFF) << 16 | (rawData[index + 3] & 0xFF) << 24;
                        bufNoneFiltered[channel].write++;
                        // With the fixed 40000-sample capacity, a longer block wraps write to 0,
                        // and later samples overwrite the start.
                        if (bufNoneFiltered[channel].write > dataSizePerChannel ||
                            bufNoneFiltered[channel].write >= bufNoneFiltered[channel].size)
                            bufNoneFiltered[channel].write = 0;
                        channel++;
                        index += 4;
                    }
                    framesRead++;
                }
                // The buffer holds the block's samples, up to its size.
                for (int i = 0; i < none_filtered_data.Count(); i++)
                    bufNoneFiltered[i].available = Math.Min(dataSizePerChannel, bufNoneFiltered[i].size);
                
                // Resets the current reader. The next BeginReadMeasurementData then seeks to the
                // filtered block by absolute position.
                measurementFile.RewindMeasurementStream();

                MeasurementFile.Header headerFiltered;
                if ((headerFiltered = measurementFile.FindHeaderID(MeasurementType.getHeaderId(DATA_TYPE_FILTERED))) == null)
                    return;

                // Recomputed because the filtered block carries its own size.
                dataSizePerChannel = (headerFiltered.dataSize / 4) / channelCount;

                // Filtered buffers are sized exactly from this header and replace those of an
                // earlier load.
                for (int i = 0; i < channelCount; i++)
                    if (filtered_data.Count() > i)
                        filtered_data[i] = new StorageBuffer(dataSizePerChannel);
                    else
                        filtered_data.Add(new StorageBuffer(dataSizePerChannel));

                StorageBuffer[] bufFiltered = new StorageBuffer[filtered_data.Count()];
                for (int i = 0; i < filtered_data.Count(); i++)
                {
                    bufFiltered[i] = filtered_data[i];
                    bufFiltered[i].write = 0;
                }

                measurementFile.BeginReadMeasurementData(headerFiltered);
                framesRead = 0;
                while (framesRead < dataSizePerChannel)
                {
                    if (!measurementFile.ReadMeasurementData(rawData, 0, sizeof(int) * channelCount)) break;

                    int channel = 0;
                    int index = 0;
                    while (channel < channelCount)
                    {
                        bufFiltered[channel].data[bufFiltered[channel].write] = (rawData[index + 0] & 0xFF) | (rawData[index + 1] & 0xFF) << 8 | (rawData[index + 2] & 0xFF) << 16 | (rawData[index + 3] & 0xFF) << 24;
                        bufFiltered[channel].write++;
                        // Here size equals dataSizePerChannel, so write reaches size after the
                        // last full frame and wraps to 0.
                        if (bufFiltered[channel].write > dataSizePerChannel ||
                            bufFiltered[channel].write >= bufFiltered[channel].size)
                            bufFiltered[channel].write = 0;
                        channel++;
                        index += 4;
                    }
                    framesRead++;
                }
                // After a complete read every write index has wrapped to 0, so available equals
                // size.
                for (int i = 0; i < filtered_data.Count(); i++)
                    bufFiltered[i].available = bufFiltered[i].size - bufFiltered[i].write;

                // Closes the BufferedStream, which also closes the stream it wraps.
                measurementFile.EndReadMeasurementData();
            }
        }

    }
}
