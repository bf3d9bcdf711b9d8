using System.Linq;
using System.IO;
using System.Windows;
using System;
using System.Collections.Generic;

namespace EcgFilter
{
    /// <summary>
    /// Class to create and read a GARRIDOR measurement file.
    /// </summary>
    public class MeasurementFile
    {
        // --- Central GARRIDOR Header identification data
        public readonly static int HEADER_ID_ECG12REST_DATA = 0x100;
        /// <summary>
        /// Only the ECG data ID is looked up in the code shown; the other IDs label block types in
        /// the same file format.
        /// </summary>
        public readonly static int HEADER_ID_ECG12REST_DATAPARAMETERS = 0x101;
        public readonly static int HEADER_ID_ECG12REST_ANALYSIS = 0x102;
        public readonly static int HEADER_ID_BP_DATA_FILTERED = 0x200;
        public readonly static int HEADER_ID_BP_DATA_UNFILTERED = 0x201;
        public readonly static int HEADER_ID_BP_RESULTS = 0x202;
        public readonly static int HEADER_ID_BP_DUAL_DATA_FILTERED = 0x203;
        public readonly static int HEADER_ID_BP_DUAL_DATA_UNFILTERED = 0x204;
        public readonly static int HEADER_ID_BP_DUAL_RESULTS = 0x205;
        public readonly static int HEADER_ID_ABI3_DATA_FILTERED = 0x206;
        public readonly static int HEADER_ID_ABI3_DATA_UNFILTERED = 0x207;
        public readonly static int HEADER_ID_ABI3_RESULTS = 0x208;
        public readonly static int HEADER_ID_ABI4_DATA_FILTERED = 0x209;
        public readonly static int HEADER_ID_ABI4_DATA_UNFILTERED = 0x20A;
        public readonly static int HEADER_ID_ABI4_RESULTS = 0x20B;

        // --- Data  
        /// <summary>
        /// Holds file contents.
        /// </summary>
        private Stream file;

        /// <summary>
        /// Holds all headers.
        /// </summary>
        private List<Header> headers = new List<Header>(2);

        /// <summary>
        /// This field is never set to true or read.
        /// </summary>
        private readonly bool threadRunning = false;

        private BufferedStream inStream;

        private BufferedStream outStream;

        private bool writingFileContents = false;

        private bool readingFileContents = false;
        // --- Methods


        public MeasurementFile()
        {

        }
        // -----------------------------------------------------------------------
        // --- Data Access
        // ---

        internal void SetOutputFile(Stream outputFile)
        {
            file = outputFile;
            headers.Clear();
        }

        public Stream getMeasurementFile()
        {
            return file;
        }

        // ---------------------------------------------------------------------------
        // --- Recording Garridor Measurement Files
        // ---

        /// <summary>
        /// Prepares reading the raw data that follows the given header.
        /// </summary>
        /// <param name="header">Header whose data is read.</param>
        public void BeginReadMeasurementData(Header header)
        {
            readingFileContents = true;

            try
            {
                // The buffer holds 128 frames of 12 shorts, which is 3072 bytes. The wrapper
                // shares the underlying stream, so closing it closes the file as well.
                inStream = new BufferedStream(file, 12 * sizeof(short) * 128);
                inStream.Seek(header.position + Header.HEADER_SIZE, SeekOrigin.Begin);
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Decodes size little-endian shorts into data. Returns false if fewer bytes came back, as
        /// the byte overload does.
        /// </summary>
        public bool ReadMeasurementData(short[] data, int offset, int size)
        {
            if (!readingFileContents)
            {
                return false;
            }

            try
            {
                byte[] readData = new byte[size * sizeof(short)];
                if (inStream.Read(readData, 0, size * sizeof(short)) != size * sizeof(short))
                {
                    return false;
                }

                for (int i = 0, j = 0; i < size; j += 2, i++)
                {
                    data[offset + i] = (short)(readData[j] | readData[j + 1] << 8);
                }
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false if fewer than size bytes came back in a single Read call, and this is also
        /// how the caller finds the end of the data.
        /// </summary>
        public bool ReadMeasurementData(byte[] data, int offset, int size)
        {
            if (!readingFileContents)
            {
                return false;
            }

            try
            {
                if (inStream.Read(data, offset, size) != size)
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        public void EndReadMeasurementData()
        {
            // readingFileContents is never reset, so after one read a second call closes the
            // stream again.
            if (!readingFileContents)
            {
                return;
            }

            try
            {
                inStream.Close();
            }
            catch (IOException)
            {
                return;
            }
            return;
        }


        /// <summary>
        /// Try to find a Garridor Header with the given ID.
        /// </summary>
        /// <param name="ID">Header ID to look for.</param>
        /// <returns>The first matching header, or null.</returns>
        public MeasurementFile.Header FindHeaderID(int ID)
        {
            // The headers are in file order, so a duplicate ID returns the one nearest the start
            // of the file.
            foreach (Header header in headers)
            {
                if (header.ID == ID)
                {
                    return header;
                }
            }

            return null;
        }

        /// <summary>
        /// Analyses the file at the given path.
        /// </summary>
        /// <returns>True if at least one valid header was found.</returns>
        public bool AnalyseMeasurementFile(string filename)
        {
            // The opened stream is kept in this instance and is not disposed.
            return AnalyseMeasurementFile(File.Open(filename, FileMode.Open));
        }

        /// <summary>
        /// Analyses a given stream.
        /// This includes:
        /// - Checking the start and end words of each header
        /// - Parsing Header-Blocks 
        /// </summary>
        /// <returns>True if at least one valid header was found.</returns>
        public bool AnalyseMeasurementFile(Stream file)
        {
            headers.Clear();

            // The reader below is never disposed, so the stream stays open for later reads of the
            // data.
            this.file = file;

            int[] headerData = new int[Header.HEADER_SIZE / 4];

            BinaryReader input = new BinaryReader(file);

            // --- Start analysing file
            try
            {
                // --- Check size
                long filesize = input.BaseStream.Length;

                int filepointer = 0;

                while (true)
                {
                    // --- Set next position (first the starting pos of 0)
                    input.BaseStream.Seek(filepointer, SeekOrigin.Begin);

                    // --- Enough space left for another header?
                    if (filesize >= filepointer + Header.HEADER_SIZE)
                    {
                        // --- Next GarridorHeader                         
                        // <HeaderStart> <ID> <Version> <datasize> <timestamp> <padding> <CRC> <Headerend>
                        for (int n = 0; n < Header.HEADER_SIZE / 4; n++)
                        {
                            headerData[n] = input.ReadInt32();
                        }

                        // Check integrity
                        if (!(headerData[0] == unchecked((int)Header.HEADER_START) &&
                            headerData[(Header.HEADER_SIZE / 4) - 1] == unchecked((int)Header.HEADER_END)))
                        {
                            /* Error */
                            break;
                        }

                        Header header = new Header();

                        header.ID = headerData[1];
                        header.version = headerData[2];
                        header.dataSize = headerData[3];
                        header.timestamp = headerData[4];
                        header.position = filepointer;

                        // A negative size or an end past int range ends the scan, so filepointer
                        // can never overflow.
                        if (header.dataSize < 0 ||
                            (long)filepointer + Header.HEADER_SIZE + header.dataSize > int.MaxValue)
                        {
                            /* Error */
                            break;
                        }

                        // --- Ready
                        headers.Add(header);

                        // --- Move forward
                        filepointer += Header.HEADER_SIZE + header.dataSize;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }

            // An ID that is not found still counts as success here, because only the number of
            // valid headers is checked.
            if (headers.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// tabletID and filter are not used. The old file is deleted first so that no stale bytes
        /// stay behind the new, shorter content.
        /// </summary>
        public bool CreateMeasurementFile(string fileName, int tabletID, int filter)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            headers.Clear();
            return true;
        }

        public Header GetNewHeader(int ID, int version)
        {
            // -------------------------------------
            // --- Create a new Header
            // ---
            Header header = new Header();

            header.ID = ID;
            header.version = version;
            header.dataSize = 0;

            // Ticks are 100 ns, so dividing by 10^6 gives units of 0.1 s; the cast to int keeps
            // only the low 32 bits.
            long time = DateTime.Now.Ticks / 1000000;
            header.timestamp = (int)time;

            // --- Determine position of Header
            if (headers.Count == 0)
            {
                header.position = 0;
            }
            else
            {
                // Relative to last position
                Header lastHeader = headers.Last();

                // The position comes from the previous header's size at the moment this is called,
                // so that block must be fully written before a new header is added.
                header.position = lastHeader.position +
                                  lastHeader.dataSize +
                                  Header.HEADER_SIZE;
            }

            // --- Add to Header list
            headers.Add(header);

            // --- Return Header
            return header;
        }

        public bool BeginFileContents(Header header)
        {
            if (writingFileContents)
            {
                return false;
            }

            try
            {
                // Writing starts at header.position, right after the previous block.
                outStream = new BufferedStream(file, 1000);
                outStream.Seek(header.position, SeekOrigin.Begin);

                // --- fill space of GARRIDOR header with zeros
                // WriteFileHeader writes all data
                byte[] zeros = new byte[Header.HEADER_SIZE];
                // This reserves the 60 header bytes, and WriteFileHeader fills them in later with
                // a seek.
                outStream.Write(zeros, 0, Header.HEADER_SIZE);
            }
            catch (IOException)
            {
                return false;
            }

            writingFileContents = true;

            return true;
        }

        /// <summary>
        /// Each call after BeginFileContents appends a chunk to the block, until WriteFileHeader
        /// ends it.
        /// </summary>
        public bool WriteFileContents(Header header, byte[] data, int offset, int size)
        {
            if (writingFileContents)
            {
                try
                {
                    outStream.Write(data, offset, size);
                    // --- Add to DataSize
                    header.dataSize += size;
                    outStream.Flush();
                }
                catch (IOException)
                {
                    return false;
                }
            }

            return true;
        }

        public void Close()
        {
            try
            {
                file.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends the block that BeginFileContents started; returns false on an IOException. The
        /// writer is left open because disposing it would close the file.
        /// </summary>
        public bool WriteFileHeader(Header header)
        {
            try
            {
                BinaryWriter fileHandle = new BinaryWriter(file);
                fileHandle.Seek(header.position, SeekOrigin.Begin);

                // Layout, all little-endian int32: start, ID, version, dataSize, timestamp, 32
                // bytes of padding, crc, end, which is 60 bytes in total and matches HEADER_SIZE.
                fileHandle.Write(Header.HEADER_START);
                fileHandle.Write(header.ID);
                fileHandle.Write(header.version);
                fileHandle.Write(header.dataSize);
                fileHandle.Write(header.timestamp);

                // Padding
                byte[] padding = new byte[32];
                fileHandle.Write(padding);

                // CRC
                fileHandle.Write(header.crc);

                fileHandle.Write(Header.HEADER_END);
                writingFileContents = false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        // ------------------------------------------------------------------------
        // --- GarridorHeader class
        // ---    
        public class Header
        {
            /// <summary>
            /// 60 bytes, or 15 int32 words; the analyser reads word 0 as the start marker and word
            /// 14 as the end marker.
            /// </summary>
            public readonly static int HEADER_SIZE = 0x3C;

            /// <summary>
            /// Position in input file.
            /// </summary>
            public int position;

            public readonly static uint HEADER_START = 0xFF0A50FF;

            public int ID;
            public int version;
            public int timestamp;
            /// <summary>
            /// The value is written as it stands and never checked when reading.
            /// </summary>
            public int crc;
            public readonly static uint HEADER_END = 0xA0FFFF05;
            /// <summary>
            /// Bytes of raw data after the header; parsing rejects a negative value.
            /// </summary>
            public int dataSize;
        }
    }
}
