/*
 * Checks, ignoring case, whether a language code is one of the two supported codes.
 */
using System;
using System.Linq;

namespace PDFGenerator
{
    internal static class Localization
    {
        public static bool CheckLanguageValid(string Language)
        {
            return ValidLanguages.Select(e => e.ToLower()).Contains(Language.ToLower());
        }

        static string[] ValidLanguages = { "en_US", "sl_SI" };
    }
}
