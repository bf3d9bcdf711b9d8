/*
 * Holds cuff-based blood-pressure data and loads it from a measurement file for one of the
 * measurement types described by the nested Type class. A Type fixes how many cuffs are read and
 * which header ids carry filtered, unfiltered and results data. The loading constructors first
 * give every cuff an unfiltered buffer, a calibration record and an intermediate buffer, then call
 * LoadMeasurement. LoadMeasurement reads the unfiltered block into those buffers and the filtered
 * block into freshly sized buffers. The nested BPResult class turns arm and leg results into ABI
 * or TBI ratios, gated by the bit-flag error codes E1 to E12.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MeasurementData
{
    public class BPMeasurement
    {

        private static readonly string TAG = "CuffMeasurement";

        private static readonly int MEAS_PREINFLATION = 1;
        private static readonly int MEAS_INFLATION    = 2;
        private static readonly int MEAS_EQUALISATION = 3;
        private static readonly int MEAS_DEFLATION    = 4;

        /// <summary>
        /// The largest cuffCount of any static Type is 4, which matches this bound and the size of
        /// lastPacketNumber.
        /// </summary>
        private static readonly int MAX_CUFFS = 4;

        /// <summary>
        /// Capacity, in samples, of each cuff's unfiltered buffer; LoadMeasurement wraps its write
        /// index back to 0 when it reaches this size.
        /// </summary>
        private static readonly int NONE_FILTERED_BUFFER_SIZE = 40000;
        private static readonly int FILTERED_BUFFER_SIZE      = 40000;
        private static readonly int INTERMEDIATE_BUFFER_SIZE  = 500;

        /// <summary>
        /// Selectors for Type.getHeaderId: they pick offset 0, 1 or 2 from a type's filtered header
        /// id.
        /// </summary>
        public const int DATA_TYPE_FILTERED   = 1;
        public const int DATA_TYPE_UNFILTERED = 2;
        public const int DATA_TYPE_RESULTS    = 3;

        /// <summary>
        /// Single-bit error flags, combined with | into a result's err field and tested with &amp;.
        /// </summary>
        public static readonly int E1 = 0x00000001;
        public static readonly int E2 = 0x00000002;
        public static readonly int E3 = 0x00000004;
        public static readonly int E4 = 0x00000008;
        public static readonly int E5 = 0x00000010;
        public static readonly int E6 = 0x00000020;
        public static readonly int E7 = 0x00000040;
        public static readonly int E8 = 0x00000080;
        public static readonly int E9 = 0x00000100;
        public static readonly int E10 = 0x00000200;
        public static readonly int E11 = 0x00000400;
        public static readonly int E12 = 0x00000800;

        /// <summary>
        /// Each mask joins the four flags shared by all of them (E1, E2, E3, E11) with one flag of
        /// its own: E8 for systolic, E9 for diastolic, E10 for MAP and E4 for heart rate.
        /// </summary>
        public static readonly int ERROR_SYSTOLIC_CODES = E2 | E1 | E3 | E11 | E8;
        public static readonly int ERROR_DIASTOLIC_CODES = E2 | E1 | E3 | E11 | E9;
        public static readonly int ERROR_MAP_CODES = E2 | E1 | E3 | E11 | E10;
        public static readonly int ERROR_HR_CODES = E2 | E1 | E3 | E11 | E4;

        /// <summary>
        /// Each instance pairs an id with its filtered-data header id, a cuff count and a name.
        /// </summary>
        public class Type
        {
            /// <summary>
            /// Maps ids 1 to 6 to the matching static instance; any other value, including 0 or a
            /// negative, falls back to BP.
            /// </summary>
            public static Type GetType(int i)
            {
                switch (i)
                {
                    case 1:
                        return BP;
                    case 2:
                        return BPDUAL;
                    case 3:
                        return ABI3;
                    case 4:
                        return ABI4;
                    case 5:
                        return TBI3;
                    case 6:
                        return TBI4;
                    default:
                        return BP;
                }
            }

            /// <summary>
            /// Cuff counts: BP 1, BPDUAL 2, ABI3 and TBI3 3, ABI4 and TBI4 4. The header id stored
            /// is always the filtered-data one.
            /// </summary>
            public static readonly Type BP      = new Type(1, MeasurementFile.HEADER_ID_BP_DATA_FILTERED,      1, "BP");
            public static readonly Type BPDUAL  = new Type(2, MeasurementFile.HEADER_ID_BP_DUAL_DATA_FILTERED,   2, "BPDUAL");
            public static readonly Type ABI3    = new Type(3, MeasurementFile.HEADER_ID_ABI3_DATA_FILTERED,       3, "ABI3");
            public static readonly Type ABI4    = new Type(4, MeasurementFile.HEADER_ID_ABI4_DATA_FILTERED,       4, "ABI4");
            public static readonly Type TBI3    = new Type(5, MeasurementFile.HEADER_ID_TBI3_DATA_FILTERED,       3, "TBI3");
            public static readonly Type TBI4    = new Type(6, MeasurementFile.HEADER_ID_TBI4_DATA_FILTERED,       4, "TBI4");

            private readonly int id;
            private readonly int headerId;
            private readonly int cuffCount;
            private readonly string name;

            public Type(int id, int headerId, int cuffCount, String name)
            {
                this.id = id;
                this.headerId = headerId;
                this.cuffCount = cuffCount;
                this.name = name;
            }

            public int getId()
            {
                return id;
            }

            /// <summary>
            /// Adds 0 for filtered, 1 for unfiltered and 2 for results to the filtered header id,
            /// so those three ids are taken as consecutive; BPDUAL unfiltered, for example, is
            /// HEADER_ID_BP_DUAL_DATA_FILTERED + 1. Any other dataTypeID keeps offset 0 and yields
            /// the filtered id.
            /// </summary>
            public int getHeaderId(int dataTypeID)
            {
                int offset = 0;
                switch (dataTypeID)
                {
                    case DATA_TYPE_FILTERED:               offset = 0; break;
                    case DATA_TYPE_UNFILTERED:             offset = 1; break;
                    case DATA_TYPE_RESULTS:                offset = 2; break;
                }
                return headerId + offset;
            }

            public int getCuffCount()
            {
                return cuffCount;
            }

            public String getName()
            {
                return name;
            }
        }

        /// <summary>
        /// Per-cuff result values; err carries the E-flag bits that the index methods test.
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

            public BPResult()
            {
            }

            public BPResult(float sys, float dia, float max, float amp, float hr, int maxIdx, int err, int deflationStartIndex, int role)
            {
                this.sys                 = sys;
                this.dia                 = dia;
                this.max                 = max;
                this.amp                 = amp;
                this.hr                  = hr;
                this.maxIdx              = maxIdx;
                this.err                 = err;
                this.deflationStartIndex = deflationStartIndex;
                this.role                = role;
            }

            /// <summary>
            /// Returns 0 when the arm's err has any of E2, E3, E5, E6, E8, E11 or E12 set, or the
            /// leg's has any of E1, E2, E3, E5, E8 or E11. Otherwise it returns leg systolic over
            /// arm systolic; for example, leg 126 and arm 140 give 0.9.
            /// </summary>
            public static float getABIIndexFloat(BPResult arm, BPResult leg)
            {
                if (((arm.err & E2 ) != 0) ||
                    ((leg.err & E2 ) != 0) ||
                    ((arm.err & E3 ) != 0) ||
                    ((leg.err & E1 ) != 0) ||
                    ((arm.err & E11) != 0) ||
                    ((leg.err & E3 ) != 0) ||
                    ((arm.err & E5 ) != 0) ||
                    ((leg.err & E5 ) != 0) ||
                    ((arm.err & E8 ) != 0) ||
                    ((leg.err & E8 ) != 0) ||
                    ((leg.err & E11) != 0) ||
                    ((arm.err & E12) != 0) ||
                    ((arm.err & E6 ) != 0))
                {
                    return 0.0f;
                }

                return leg.sys / arm.sys;
            }

            /// <summary>
            /// Applies the same flag checks and the same leg-to-arm systolic ratio as
            /// getABIIndexFloat.
            /// </summary>
            public static float getTBIIndexFloat(BPResult arm, BPResult leg)
            {
                if (((arm.err & E2 ) != 0) ||
                    ((leg.err & E2 ) != 0) ||
                    ((arm.err & E3 ) != 0) ||
                    ((leg.err & E1 ) != 0) ||
                    ((arm.err & E11) != 0) ||
                    ((leg.err & E3 ) != 0) ||
                    ((arm.err & E5 ) != 0) ||
                    ((leg.err & E5 ) != 0) ||
                    ((arm.err & E8 ) != 0) ||
                    ((leg.err & E8 ) != 0) ||
                    ((leg.err & E11) != 0) ||
                    ((arm.err & E12) != 0) ||
                    ((arm.err & E6 ) != 0))
                {
                    return 0.0f;
                }

                return leg.sys / arm.sys;
            }

            /// <summary>
            /// A zero from the float method becomes the text "E1", whether it comes from an error
            /// flag or from a leg systolic of exactly 0. Any other ratio is formatted with
            /// float.ToString, which follows the current culture.
            /// </summary>
            public static String getABIIndexString(BPResult arm, BPResult leg)
            {
                float ret = getABIIndexFloat(arm, leg);
                if (ret == 0.0f)
                {
                    return "E1";
                }
                return ret.ToString();
            }

            public static String getTBIIndexString(BPResult arm, BPResult leg)
            {
                float ret = getTBIIndexFloat(arm, leg);
                if (ret == 0.0f)
                {
                    return "E1";
                }
                return ret.ToString();
            }
        }

        /// <summary>
        /// Parser reused by every LoadMeasurement call on this instance.
        /// </summary>
        private MeasurementFile measurementFile = new MeasurementFile();

        public class CaliData
        {
            public int adc0;
            public int adc100;
            public int adc200;
            public int adc300;

            public CaliData()
            {
            }
        }
        /// <summary>
        /// One entry per cuff, added by the loading constructors.
        /// </summary>
        public List<CaliData> caliData = new List<CaliData>();

        /// <summary>
        /// write is the next slot to fill and available is how many samples LoadMeasurement counts
        /// as valid; decimate is set to 0 for the intermediate buffers.
        /// </summary>
        public class StorageBuffer
        {
            public int[] data;
            public int size;
            public int write;
            public int read;
            public int available;
            public int inflationStartIndex;
            public int deflationStartIndex;
            public int decimate;
            public int decimateCounter;

            public StorageBuffer(int size)
            {
                this.data = new int[size];
                this.size = size;
            }
        }

        /// <summary>
        /// none_filtered_data and intermediate_buffer get one buffer per cuff in the loading
        /// constructors. filtered_data is built inside LoadMeasurement, one buffer per cuff sized
        /// to the filtered packet count.
        /// </summary>
        public List<StorageBuffer> none_filtered_data = new List<StorageBuffer>();
        public List<StorageBuffer> filtered_data = new List<StorageBuffer>();
        public List<StorageBuffer> intermediate_buffer = new List<StorageBuffer>();

        /// <summary>
        /// Leaves every per-cuff list empty. LoadMeasurement indexes none_filtered_data by cuff, so
        /// it relies on the lists that the other constructors fill.
        /// </summary>
        public BPMeasurement()
        {
        }

        public BPMeasurement(Stream dataStream, Type MeasurementType)
        {
            // i holds the cuff count and j counts up to it, so each cuff has its buffers before
            // LoadMeasurement indexes them by cuff.
            for (int i = MeasurementType.getCuffCount(), j = 0; j < i; j++)
            {
                none_filtered_data.Add(new StorageBuffer(NONE_FILTERED_BUFFER_SIZE));
                caliData.Add(new CaliData());
                StorageBuffer intermediate_storage_buffer = new StorageBuffer(INTERMEDIATE_BUFFER_SIZE);
                intermediate_storage_buffer.decimate = 0;
                intermediate_buffer.Add(intermediate_storage_buffer);
            }
            LoadMeasurement(dataStream, MeasurementType);
        }

        public BPMeasurement(String filePath, Type MeasurementType)
        {
            for (int i = MeasurementType.getCuffCount(), j = 0; j < i; j++)
            {
                none_filtered_data.Add(new StorageBuffer(NONE_FILTERED_BUFFER_SIZE));
                caliData.Add(new CaliData());
                StorageBuffer intermediate_storage_buffer = new StorageBuffer(INTERMEDIATE_BUFFER_SIZE);
                intermediate_storage_buffer.decimate = 0;
                intermediate_buffer.Add(intermediate_storage_buffer);
            }
            using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // The using declaration disposes the stream when the constructor returns, after this
            // load has finished reading it.
            LoadMeasurement(stream, MeasurementType);
        }

        /// <summary>
        /// Reads two header blocks in order: first the unfiltered samples into the per-cuff
        /// buffers, then, after a rewind, the filtered samples into newly sized buffers. If the
        /// file does not analyse or the unfiltered header is missing, nothing changes. If only the
        /// filtered header is missing or has a negative size, the unfiltered data stays loaded and
        /// filtered_data keeps its earlier contents.
        /// </summary>
        public void LoadMeasurement(Stream file, Type MeasurementType)
        {
            if (measurementFile.AnalyseMeasurementFile(file))
            {
                int cuff_count = MeasurementType.getCuffCount();
                // One packet: a 4-byte value for every cuff.
                byte[] buf = new byte[cuff_count * 4];

                MeasurementFile.Header header = measurementFile.FindHeaderID(MeasurementType.getHeaderId(DATA_TYPE_UNFILTERED));
                if (header == null)
                {
                    return;
                }
                int max_data_packets;

                // Copies only the references, so the writes below land in the buffers held by
                // none_filtered_data; each one restarts at index 0.
                StorageBuffer[] none_filtered_copy = new StorageBuffer[none_filtered_data.Count];
                for (int i = 0; i < none_filtered_data.Count; i++)
                {
                    none_filtered_copy[i] = none_filtered_data[i];
                    none_filtered_copy[i].write = 0;
                }

                // Packets per cuff; for example, a 48000-byte block with 3 cuffs gives 48000 / 4 /
                // 3 = 4000 packets. Integer division drops a trailing partial packet.
                max_data_packets = header.dataSize / 4 / cuff_count;
                measurementFile.BeginReadMeasurementData(header);
                int sampling_interval = 1;
                // A sampling_interval of 1 reads every packet; a failed read ends the loop early.
                for (int packet = 0; packet < max_data_packets; packet += sampling_interval)
                {
                    if (measurementFile.ReadMeasurementData(buf, 0, 4 * cuff_count) == false)
                    {
                        break;
                    }
                    int cuff, i;
                    for (cuff = 0, i = 0; cuff < cuff_count; cuff++, i += 4)
                    {
                        // Rebuilds a little-endian 32-bit value; the fourth byte shifted by 24
                        // carries the sign bit, so bytes FF FF FF FF give -1.
                        none_filtered_copy[cuff].data[none_filtered_copy[cuff].write]  = buf[i + 0] & 0xFF;
                        none_filtered_copy[cuff].data[none_filtered_copy[cuff].write] |= (buf[i + 1] & 0xFF) << 8;
                        none_filtered_copy[cuff].data[none_filtered_copy[cuff].write] |= (buf[i + 2] & 0xFF) << 16;
                        none_filtered_copy[cuff].data[none_filtered_copy[cuff].write] |= (buf[i + 3] & 0xFF) << 24;

                        none_filtered_copy[cuff].write++;
                        // The write index wraps to 0 once it reaches the buffer size, so with more
                        // than 40000 packets the later samples overwrite the earliest ones.
                        if (none_filtered_copy[cuff].write > max_data_packets ||
                            none_filtered_copy[cuff].write >= none_filtered_copy[cuff].size)
                        {
                            none_filtered_copy[cuff].write = 0;
                        }
                    }
                }
                int nfd;
                for (nfd = 0; nfd < none_filtered_data.Count(); nfd++)
                {
                    // Taken from the header's packet count and capped at the buffer size: 4000
                    // packets give 4000, and 50000 give 40000.
                    none_filtered_copy[nfd].available = Math.Min(max_data_packets, none_filtered_copy[nfd].size);
                }

                // Both blocks come from the same stream, so it is rewound between them.
                measurementFile.RewindMeasurementStream();

                header = measurementFile.FindHeaderID(MeasurementType.getHeaderId(DATA_TYPE_FILTERED));
                if (header == null || header.dataSize < 0)
                {
                    return;
                }
                max_data_packets = header.dataSize / 4 / cuff_count;
                // Each filtered buffer is replaced by a new one exactly max_data_packets long.
                // Existing list slots are reused and the rest are appended, so earlier filtered
                // data is discarded.
                for (int k = 0; k < cuff_count; k++)
                {
                    if (filtered_data.Count() > k)
                    {
                        filtered_data[k] = new StorageBuffer(max_data_packets);
                    }
                    else
                    {
                        filtered_data.Add(new StorageBuffer(max_data_packets));
                    }
                }
                StorageBuffer[] filtered_copy = new StorageBuffer[filtered_data.Count()];
                for (int k = 0; k < filtered_data.Count(); k++)
                {
                    filtered_copy[k] = filtered_data[k];
                    filtered_copy[k].write = 0;
                }

                measurementFile.BeginReadMeasurementData(header);
                for (int packet = 0; packet < max_data_packets; packet += sampling_interval)
                {
                    if (measurementFile.ReadMeasurementData(buf, 0, 4 * cuff_count) == false)
                    {
                        break;
                    }

                    int cuff, i;
                    for (cuff = 0, i = 0; cuff < cuff_count; cuff++, i += 4)
                    {
                        filtered_copy[cuff].data[filtered_copy[cuff].write] = buf[i + 0] & 0xFF;
                        filtered_copy[cuff].data[filtered_copy[cuff].write] |= (buf[i + 1] & 0xFF) << 8;
                        filtered_copy[cuff].data[filtered_copy[cuff].write] |= (buf[i + 2] & 0xFF) << 16;
                        filtered_copy[cuff].data[filtered_copy[cuff].write] |= (buf[i + 3] & 0xFF) << 24;
                        filtered_copy[cuff].write++;
                        // Here the buffer size equals max_data_packets, so after a full read the
                        // write index wraps back to 0.
                        if (filtered_copy[cuff].write > max_data_packets ||
                            filtered_copy[cuff].write >= filtered_copy[cuff].size)
                        {
                            filtered_copy[cuff].write = 0;
                        }
                    }
                }
                for (int ncc = 0; ncc < filtered_data.Count(); ncc++)
                {
                    // After a full read write is 0, so available equals size; if reading stopped
                    // after n packets, available is size minus n.
                    filtered_copy[ncc].available = filtered_copy[ncc].size - filtered_copy[ncc].write;
                }
                measurementFile.EndReadMeasurementData();
            }
        }

        /// <summary>
        /// Samples per cuff packet; sets the length of both pressure arrays in CuffPacket.
        /// </summary>
        public const int PACKET_SAMPLES = 25;

        public class CuffPacket
        {
            private int packetNumber;
            private short statusData;
            private short pressureData;
            private short crc;
            private int[] relativePressure = new int[PACKET_SAMPLES];
            private int[] filteredPressure = new int[PACKET_SAMPLES];

            public CuffPacket()
            {
            }
        }

        public BPResult lastBPResults = new BPResult();
        public List<BPResult> cuffResults = new List<BPResult>();
        private CuffPacket lastCuffPacket = new CuffPacket();
        private int[] lastPacketNumber = new int[MAX_CUFFS];

        public class DataStorage
        {
            /// <summary>
            /// Allocates numChannels arrays of length samples each and resets write, discarding any
            /// earlier data.
            /// </summary>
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



        public const int LEFT_ARM  = 0;
        public const int RIGHT_ARM = 1;
        public const int LEFT_LEG  = 2;
        public const int RIGHT_LEG = 3;

        private string mainUnitSerial;
        private int selectedCuffRole;
    }


}
