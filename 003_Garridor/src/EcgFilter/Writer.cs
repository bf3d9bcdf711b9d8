/*
 * Encodes 12-channel ECG sample arrays into a measurement file, either on disk or in a
 * MemoryStream, under the ECG12REST_DATA header that ECGMeasurement.LoadMeasurement reads back.
 * Each public write path creates a fresh MeasurementFile and header through a
 * CreateMeasurementFile overload, packs the samples with ArrangeData, writes the contents and then
 * writes the header. The file and header live in fields shared by all methods, so Close acts on
 * whichever file the most recent write created. The file path closes the file at once, while the
 * memory path leaves it open and hands back the stream rewound to its start.
 */
using System;
using System.Linq;
using System.IO;
using MeasurementData;

namespace EcgFilter {
	class Writer
	{
		/// <summary>
		/// Replaced on every write call, so only the latest file can still be closed through Close.
		/// </summary>
		public MeasurementFile measurementFile;
		public MeasurementFile.Header currentMeasurementDataHeader;

		/// <summary>
		/// Creates the named file, passing filter and the fixed value 1 through. It then sets up
		/// one ECG12REST_DATA header and opens its contents section, which has to happen before
		/// WriteFileContents is called.
		/// </summary>
		void CreateMeasurementFile(int filter, String filename) {
			measurementFile = new MeasurementFile ();
			measurementFile.CreateMeasurementFile (filename, 1, filter);
			currentMeasurementDataHeader = measurementFile.GetNewHeader (MeasurementFile.HEADER_ID_ECG12REST_DATA, 1);
			measurementFile.BeginFileContents (currentMeasurementDataHeader);
		}

		/// <summary>
		/// Same sequence as the named-file overload, but the measurement file writes into the
		/// caller's stream instead of creating a file.
		/// </summary>
		void CreateMeasurementFile(int filter, Stream outputStream) {
			measurementFile = new MeasurementFile ();
			measurementFile.SetOutputFile (outputStream);
			currentMeasurementDataHeader = measurementFile.GetNewHeader (MeasurementFile.HEADER_ID_ECG12REST_DATA, 1);
			measurementFile.BeginFileContents (currentMeasurementDataHeader);
		}

		public void WriteDataToFile(short[][] data, int filter, string outputFile) {
			CreateMeasurementFile (filter, outputFile);
			byte[] coded_data = ArrangeData (data);
			measurementFile.WriteFileContents (currentMeasurementDataHeader, coded_data, 0, coded_data.Length);
			// The header is written only after its contents, keeping the BeginFileContents,
			// WriteFileContents, WriteFileHeader order that both write paths follow.
			measurementFile.WriteFileHeader (currentMeasurementDataHeader);
			measurementFile.Close ();
		}

		/// <summary>
		/// Unlike WriteDataToFile, this does not close the measurement file, so the caller gets a
		/// stream it can read at once and may call Close afterwards.
		/// </summary>
		public MemoryStream WriteDataToMemoryStream(short[][] data, int filter) {
			MemoryStream ret = new MemoryStream ();
			CreateMeasurementFile (filter, ret);
			byte[] coded_data = ArrangeData (data);
			measurementFile.WriteFileContents (currentMeasurementDataHeader, coded_data, 0, coded_data.Length);
			measurementFile.WriteFileHeader (currentMeasurementDataHeader);
			try {
				// Rewinds so the caller reads from the first byte; if setting the position throws,
				// null is returned instead of the stream.
				ret.Position = 0;
				return ret;
			} catch (Exception)
			{
				return null;
			}
		}

		public void Close() {
			measurementFile.Close ();
		}

		/// <summary>
		/// Interleaves samples by time: for each sample index i, channels 0 to 11 are stored in
		/// order, two bytes each, low byte first. The output length is samples × channel count × 2,
		/// and every channel array is read up to the length of data[0].
		/// </summary>
		byte[] ArrangeData(short[][] data) 
		{
			int channels = data.Count (); //switch for number of channels (see ECGmeasurement.cs)
			int array_length = data [0].Length;
			byte[] coded_data = new byte[(data[0].Length * channels) * 2];
			int channel_index = 0;
			// Byte offset is (channels*i + channel)*2; with 12 channels, sample 1 of channel 3
			// lands at (12+3)*2 = 30 and 31.
			for (int i = 0; i < array_length; i++) {
				channel_index = 0;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				// The shift keeps the sign and the mask takes the upper byte, so -2 (0xFFFE) is
				// stored as FE then FF.
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);

				channel_index++;
				coded_data [(channels * i + channel_index) * 2 + 0] = (byte) (data [channel_index][i] & 0xFF);
				coded_data [(channels * i + channel_index) * 2 + 1] = (byte) ((data [channel_index][i] >> 8) & 0xFF);
			}

			return coded_data;
		}
	}
}
