using System;

namespace EcgFilter
{
    /// <summary>
    /// Start of the EcgFilter tool: loads a measurement file, low-pass filters its ECG block and
    /// writes the result as a new measurement file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: EcgFilter <input.mes> <filter> <output.mes>");
                return 1;
            }

            int filter = int.Parse(args[1]);
            ECGMeasurement measurement = new ECGMeasurement(args[0]);
            if (measurement.precisionData.data == null)
            {
                Console.Error.WriteLine("No 12-lead ECG block in " + args[0]);
                return 1;
            }
            measurement.ApplyFilter(filter);
            new Writer().WriteDataToFile(measurement.precisionData.data, filter, args[2]);
            return 0;
        }
    }
}
