/*
 * Stores settings objects as JSON files in a fixed folder under the user's roaming application
 * data. Get reads a file, or creates it with default values when it is missing. Save overwrites
 * the whole file. Every I/O or parse error is swallowed, so callers always receive an object,
 * possibly a fresh default, and never an exception.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace mTABLET_Print_Service.Extensions
{
    public static class Settings
    {
        public static T Get<T>(string SettingsFile) where T : new()
        {
            var file = new FileInfo(Path.Combine(Constants.SettingsLocation, SettingsFile));
            // A missing file is written with defaults at once, so the next Get reads it back
            // instead of creating it again.
            return !file.Exists ? CreateNewFile<T>(file.FullName) : RetrieveSettingsFile<T>(file.FullName);
        }

        public static void Save<T>(string SettingsFile, T objectToSave) where T : new()
        {
            var file = new FileInfo(Path.Combine(Constants.SettingsLocation, SettingsFile));
            try
            {
                // The folder is created first because CreateText fails when the directory does not
                // exist.
                if (!file.Directory.Exists)
                    file.Directory.Create();
                var json = JsonConvert.SerializeObject(objectToSave);
                // CreateText truncates an existing file, so the whole previous content is replaced
                // by the new JSON.
                using (var outStream = file.CreateText())
                {
                    outStream.WriteLine(json);
                }
            }
            catch (Exception)
            {
            }
        }

        private static T CreateNewFile<T>(string filepath) where T : new()
        {
            try
            {
                var settings = new T();
                var file = new FileInfo(filepath);
                if (!file.Directory.Exists)
                    file.Directory.Create();
                using (var outStream = file.CreateText())
                {
                    outStream.WriteLine(JsonConvert.SerializeObject(settings));
                }
                return settings;
            }
            catch (Exception)
            {
                // When writing fails, defaults are still returned but nothing is on disk, so the
                // next Get tries to create the file again.
                return new T();
            }
        }

        private static T RetrieveSettingsFile<T>(string filepath) where T : new()
        {
            try
            {
                var file = new FileInfo(filepath);
                using (var reader = file.OpenText())
                {
                    var settings = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                    // Json.NET returns null for empty text or a literal null, so a default
                    // instance is used instead.
                    if (settings == null)
                        settings = new T();
                    return settings;
                }
            }
            catch (Exception)
            {
                // A corrupt or unreadable file yields defaults but stays as it is until the next
                // Save overwrites it.
                return new T();
            }
        }

        public static class Constants
        {
            public static readonly string UserSettings = "UserSettings.dat";
            public static readonly string PortsConfiguration = "PortsConfiguration.dat";
            /// <summary>
            /// Path.Combine joins this relative folder to the roaming application data path, and
            /// all settings files live there.
            /// </summary>
            public static readonly string SettingsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"GARRIDOR/PrintServiceSettings");
            public static readonly string GARRIDORPrinterName = "GARRIDOR PDF Printer";
        }
    }
}
