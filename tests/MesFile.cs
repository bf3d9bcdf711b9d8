using System;
using System.Collections.Generic;
using System.IO;
using MeasurementData;

namespace Tests
{
    /// <summary>
    /// Writes measurement files for the tests through MeasurementFile's own write calls.
    /// </summary>
    public static class MesFile
    {
        public static string TempPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mes");
        }

        /// <summary>
        /// Writes the blocks back to back, as a recording does: each block's data in two chunks,
        /// then its header.
        /// </summary>
        public static string Write(params (int id, byte[] data)[] blocks)
        {
            string path = TempPath();
            MeasurementFile file = new MeasurementFile();
            file.CreateMeasurementFile(path, 1, 0);
            foreach ((int id, byte[] data) in blocks)
            {
                MeasurementFile.Header header = file.GetNewHeader(id, 1);
                file.BeginFileContents(header);
                file.WriteFileContents(header, data, 0, data.Length / 2);
                file.WriteFileContents(header, data, data.Length / 2, data.Length - data.Length / 2);
                file.WriteFileHeader(header);
            }
            file.Close();
            return path;
        }

        /// <summary>
        /// Interleaves the channels frame by frame, each sample as toBytes gives it.
        /// </summary>
        public static byte[] Frames<T>(T[][] channels, Func<T, byte[]> toBytes)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < channels[0].Length; i++)
                foreach (T[] channel in channels)
                    bytes.AddRange(toBytes(channel[i]));
            return bytes.ToArray();
        }

        /// <summary>
        /// Twelve leads of n samples, each lead a differently scaled wave with negative values.
        /// </summary>
        public static short[][] Leads(int n)
        {
            short[][] leads = new short[12][];
            for (int ch = 0; ch < 12; ch++)
            {
                leads[ch] = new short[n];
                for (int i = 0; i < n; i++)
                    leads[ch][i] = (short)((ch + 1) * 100 * Math.Sin(i / 7.0 + ch) + ch);
            }
            return leads;
        }
    }
}
