/*
 * Decodes Base64 without throwing on malformed text, and finds a free file path beside a given one
 * by appending a counter.
 */
using System;
using System.IO;

namespace mTABLET_Print_Service.Extensions
{
    public static class FileHelper
    {
        public static bool TryConvertFromBase64String(string text, out byte[] bytes)
        {
            try
            {
                bytes = Convert.FromBase64String(text);
                return true;
            }
            catch (FormatException)
            {
                // Only malformed text reaches here; bytes must still be assigned, so it is null.
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// The path itself when no file has it, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string NextAvailableFilename(this string path)
        {
            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string candidate = path;

            // The given path is tested first; if "a.pdf" and "a (1).pdf" both exist, n reaches 2
            // and "a (2).pdf" is returned.
            for (int n = 1; File.Exists(candidate); n++)
            {
                candidate = Path.Combine(directory, $"{name} ({n}){extension}");
            }

            return candidate;
        }
    }
}
