using System;
using System.IO;
using MeasurementData;

namespace Example
{
    /// <summary>
    /// Prints the samples per lead of a measurement file's 12-lead ECG block and the samples per
    /// cuff of its ABI4 block, or "none" for a block the file lacks.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ECGMeasurement ecg = new ECGMeasurement(File.OpenRead(args[0]));
            Console.WriteLine("ECG: " + (ecg.precisionData.data == null ? "none" : ecg.precisionData.write + " samples per lead"));

            ABIMeasurement abi = new ABIMeasurement(File.OpenRead(args[0]), ABIMeasurement.Type.ABI4);
            Console.WriteLine("ABI4: " + (abi.filtered_data.Count == 0 ? "none" : abi.filtered_data[0].size + " samples per cuff"));
        }
    }
}
