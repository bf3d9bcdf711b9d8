/*
 * Reads and writes a container of blocks, each a 60-byte header followed by dataSize bytes of
 * data. The header holds a start marker, ID, version, dataSize and timestamp as 32-bit words, then
 * 32 zero bytes, a crc word and an end marker. Writing runs GetNewHeader, BeginFileContents, any
 * number of WriteFileContents calls, and finally WriteFileHeader, which goes back and overwrites
 * the placeholder header once the size is known. Reading runs AnalyseMeasurementFile to index the
 * headers, FindHeaderID to pick a block, then BeginReadMeasurementData, ReadMeasurementData and
 * EndReadMeasurementData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MeasurementData
{
    public class MeasurementFile
    {
        public static readonly int HEADER_ID_ECG12REST_DATA = 256;
        public static readonly int HEADER_ID_ECG12REST_DATAPARAMETERS = 257;
        public static readonly int HEADER_ID_ECG12REST_ANALYSIS = 258;

        /// <summary>
        /// Each measurement kind uses a run of three IDs in this order: filtered data, unfiltered
        /// data, results. These match the offsets added by ABIMeasurement.Type.getHeaderId.
        /// </summary>
        public static readonly int HEADER_ID_BP_DATA_FILTERED = 512;
        public static readonly int HEADER_ID_BP_DATA_UNFILTERED = 513;
        public static readonly int HEADER_ID_BP_RESULTS = 514;

        public static readonly int HEADER_ID_BP_DUAL_DATA_FILTERED = 515;
        public static readonly int HEADER_ID_BP_DUAL_DATA_UNFILTERED = 516;
        public static readonly int HEADER_ID_BP_DUAL_RESULTS = 517;

        public static readonly int HEADER_ID_ABI3_DATA_FILTERED = 518;
        public static readonly int HEADER_ID_ABI3_DATA_UNFILTERED = 519;
        public static readonly int HEADER_ID_ABI3_RESULTS = 520;

        public static readonly int HEADER_ID_ABI4_DATA_FILTERED = 521;
        public static readonly int HEADER_ID_ABI4_DATA_UNFILTERED = 522;
        public static readonly int HEADER_ID_ABI4_RESULTS = 523;


        /// <summary>
        /// These reuse the ABI3 and ABI4 values, so a lookup by a TBI ID returns the same block an
        /// ABI lookup would.
        /// </summary>
        public static readonly int HEADER_ID_TBI3_DATA_FILTERED = 518;
        public static readonly int HEADER_ID_TBI3_DATA_UNFILTERED = 519;
        public static readonly int HEADER_ID_TBI3_RESULTS = 520;

        public static readonly int HEADER_ID_TBI4_DATA_FILTERED = 521;
        public static readonly int HEADER_ID_TBI4_DATA_UNFILTERED = 522;
        public static readonly int HEADER_ID_TBI4_RESULTS = 523;
        private Stream file;

        /// <summary>
        /// Swapping the stream clears the header index, so the next GetNewHeader starts at position
        /// 0.
        /// </summary>
        internal void SetOutputFile(Stream outputFile) { file = outputFile; headers.Clear(); }

        public Stream getMeasurementFile() { return file; }

        private bool threadRunning;
        BufferedStream inStream;
        BufferedStream outStream;
        bool readingFileContents = false;

        /// <summary>
        /// One block's header. position is the byte offset of the header itself, and the block's
        /// data starts HEADER_SIZE bytes later.
        /// </summary>
        public class Header
        {
            public int position;
            public int ID;
            public int version;
            public int timestamp;
            public int crc;
            public int dataSize;

            /// <summary>
            /// Five words, 32 zero bytes, then the crc and the end marker: 20 + 32 + 4 + 4 = 60
            /// bytes.
            /// </summary>
            public static readonly int HEADER_SIZE = 60;
              public static readonly uint HEADER_START = 0xFF0A50FF;
              public static readonly uint HEADER_END = 0xA0FFFF05;
        }

        /// <summary>
        /// Headers in file order, either as parsed or as created by GetNewHeader.
        /// </summary>
        List<Header> headers = new List<Header>(2);

        public MeasurementFile()
        {
        }


        /// <summary>
        /// Marks reading as active before the seek, so even after a swallowed I/O error,
        /// ReadMeasurementData still tries the stream. Each call wraps the stream in a new 3 KB
        /// buffer.
        /// </summary>
        public void BeginReadMeasurementData(Header h)
        { 
            readingFileContents = true;
            try
            {
                inStream = new BufferedStream(file, 3 * 1024);

               inStream.Seek(h.position + Header.HEADER_SIZE, SeekOrigin.Begin);
            }
            catch (FileNotFoundException) { }
            catch (IOException) { }
        }

        public bool ReadMeasurementData(Int16[] data, int offset, int size)
        {
            if (!readingFileContents)
                return false;
            try
            {
                // Two bytes per Int16 sample, little-endian. A partial read counts as failure, as
                // in the byte overload.
                byte[] b = new byte[size * 2];

                if (inStream.Read(b, 0, size * 2) != size * 2)
                    return false;
                int dataOffset = 0, byteOffset = 0;
                while (dataOffset < size)
                {
                    // Low byte first; bytes FF FF give 65535, which the Int16 cast turns into -1.
                    data[offset + dataOffset] = (Int16)((b[byteOffset] & 0xFF) | (b[byteOffset + 1] << 8));
                    dataOffset++;
                    byteOffset += 2;
                }
            }
            catch (IOException) { return false; }
            return true;
        }

        /// <summary>
        /// Reads exactly size bytes into data at offset. Returns false if reading has not begun, if
        /// fewer bytes arrive, or if an IOException occurs.
        /// </summary>
        public bool ReadMeasurementData(byte[] data, int offset, int size)
        {
            if (!readingFileContents)
                return false;
            try
            {
                if (inStream.Read(data, offset, size) != size)
                    return false;
            }
            catch (IOException) { return false; }
            return true;
        }

        /// <summary>
        /// Closing the BufferedStream also closes the underlying stream, so any later read needs a
        /// new stream.
        /// </summary>
        public void EndReadMeasurementData()
        {
            if (!readingFileContents)
                return;
            try
            {
                inStream.Close();
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Moves the reader back to the start of the stream; before BeginReadMeasurementData the
        /// call does nothing.
        /// </summary>
        public void RewindMeasurementStream()
        {
            if (!readingFileContents)
                return;
            inStream.Position = 0;
        }

        /// <summary>
        /// Linear search in file order. With duplicate IDs the first block wins, and an unknown ID
        /// returns null.
        /// </summary>
        public Header FindHeaderID(int ID)
        {
            foreach (Header header in headers)
                if (header.ID == ID)
                    return header;
            return null;
        }

        /// <summary>
        /// Analyses a file that already exists and reads headers from it
        /// </summary>
        /// <param name="filename">The file to open and analyse</param>
        /// <returns>true if headers have been successfully read and false in any other case</returns>
        public bool AnalyseMeasurementFile(string filename)         { 
            // The FileStream opened here stays in use as this instance's stream until Close
            // releases it.
            return AnalyseMeasurementFile(new FileStream(filename, FileMode.Open)); }

        /// <summary>
        /// Analyses a file that already exists and reads headers from it
        /// </summary>
        /// <param name="file">The stream to open and analyse</param>
        /// <returns>true if headers have been successfully read and false in any other case</returns>
        public bool AnalyseMeasurementFile(Stream file)
        {
            // Clearing first means a failed parse leaves no headers from an earlier file.
            headers.Clear();
            this.file = file;
            int[] iData = new int[Header.HEADER_SIZE / 4];
            {
                // The reader is not disposed; disposing a BinaryReader closes its base stream,
                // which the later data reads still use.
                BinaryReader finp = new BinaryReader(file);
                try
                {
                    long length = finp.BaseStream.Length;
                    int position = 0;
                    while (true)
                    {
                        // The scan hops from header to header. Example: a 260-byte stream holding
                        // a header with 100 data bytes and one with 40 finds headers at 0 and 160,
                        // then stops at 260.
                        finp.BaseStream.Seek(position, SeekOrigin.Begin);

                        if (length < position + Header.HEADER_SIZE) break;

                        for (int i = 0; i < Header.HEADER_SIZE / 4; i++)
                            iData[i] = finp.ReadInt32();

                        // Is the header legit? (contains valid marker)
                        if (iData[0] != (int)Header.HEADER_START ||
                            iData[14] != (int)Header.HEADER_END)
                            break;

                        // A negative size, or one that runs past the end of the stream, stops the
                        // scan; headers found before it are kept.
                        if (iData[3] < 0 || iData[3] > length - position - Header.HEADER_SIZE)
                            break;

                        Header header = new Header();
                        // Words 0 and 14 hold the markers; word 13, the crc, is not read back.
                        header.ID = iData[1];
                        header.version = iData[2];
                        header.dataSize = iData[3];
                        header.timestamp = iData[4];
                        header.position = position;

                        headers.Add(header);

                        position += Header.HEADER_SIZE + header.dataSize;
                    }
                }
                catch (FileNotFoundException) { }
                catch (IOException) { }
            }

            // True only when at least one valid header was found, starting from the beginning of
            // the stream.
            if (headers.Count == 0)
                return false;
            return true;
        }


        /// <summary>
        /// Create a new measurement file and open it.
        /// </summary>
        /// <param name="fileName">The filename for the measurement file.</param>
        /// <param name="tabletID">The tablet ID for the measurement procedure.</param>
        /// <param name="filter">The filtering mode.</param>
        /// <returns>Returns true if the file was successfully created.</returns>
        public bool CreateMeasurementFile(string fileName, int tabletID, int filter)
        {

            // An existing file is replaced, and the new stream stays open as this instance's
            // stream until Close.
            if (File.Exists(fileName))
                File.Delete(fileName);

            file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            headers.Clear();

            return true;
        }

        /// <summary>
        /// Start a new header
        /// </summary>
        /// <param name="ID">ID number for this header</param>
        /// <param name="version">version number for this header</param>
        public Header GetNewHeader(int ID, int version)
        {
            Header header = new Header();
            header.ID = ID;
            header.version = version;
            header.dataSize = 0;

            // DateTime ticks are 100 ns each, so dividing by 1,000,000 counts tenths of a second.
            long t = System.DateTime.Now.Ticks / 1000000;
            header.timestamp = (int)t;

            // A new block goes directly after the last one. Example: a previous block at 0 with
            // 1000 data bytes puts this header at 1060. The previous block must be finished first,
            // because its dataSize is read now.
            if (headers.Count == 0)
            {
                header.position = 0;
            }
            else
            {
                Header prev = headers.Last();
                header.position = prev.position + prev.dataSize + Header.HEADER_SIZE;
            }

            headers.Add(header);

            return header;
        }

        bool writingFileContents = false;
        /// <summary>
        /// Seeks to the header position and writes 60 zero bytes as a placeholder, so the data
        /// follows at position + 60. Returns false if a block is already open.
        /// </summary>
        public bool BeginFileContents(Header header)
        {
            if (writingFileContents)
                return false;
            try
            {
                outStream = new BufferedStream(file, 1000);
                outStream.Seek(header.position, SeekOrigin.Begin);
                byte[] b = new byte[Header.HEADER_SIZE];
                outStream.Write(b, 0, Header.HEADER_SIZE);
            }
            catch (IOException) { return false; }
            writingFileContents = true;
            return true;
        }

        public bool WriteFileContents(Header header, byte[] data, int offset, int size)
        {
            if (writingFileContents)
            {
                try
                {
                    outStream.Write(data, offset, size);
                    // dataSize grows with each chunk, and WriteFileHeader writes this total.
                    header.dataSize += size;
                    // Flushing pushes the bytes to the stream before WriteFileHeader writes
                    // through its own BinaryWriter.
                    outStream.Flush();
                    // Each call appends a chunk to the block until WriteFileHeader ends it.
                }
                catch (IOException) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Any exception raised while closing is swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                file.Close();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Overwrites the placeholder at header.position and ends the block, which allows
        /// BeginFileContents again. The BinaryWriter is not disposed, since that would close the
        /// stream.
        /// </summary>
        public bool WriteFileHeader(Header header)
        {
            try
            {
                BinaryWriter fout = new BinaryWriter(file);
                fout.Seek(header.position, SeekOrigin.Begin);
                fout.Write(Header.HEADER_START);
                fout.Write(header.ID);
                fout.Write(header.version);
                fout.Write(header.dataSize);
                fout.Write(header.timestamp);

                // The zero padding keeps the crc and the end marker at words 13 and 14, where
                // AnalyseMeasurementFile looks for the end marker.
                byte[] temp = new byte[32];
                fout.Write(temp);
                fout.Write(header.crc);
                fout.Write(Header.HEADER_END);
                writingFileContents = false;
            }
            catch (FileNotFoundException) { return false; }
            catch (IOException) { return false; }
            return true;
        }
    }
}
