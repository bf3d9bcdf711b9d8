/*
 * Stand-in for WPFLocalizeExtension, which no registry here serves: LocExtension resolves a key of
 * the form "assembly:dictionary:key" from that assembly's embedded resource of that dictionary name,
 * for the current UI culture. Only the members the print service's LocalizationHelper calls are here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        private readonly string key;

        public LocExtension(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// Sets result to the entry's text, or null, and returns whether an entry was found.
        /// </summary>
        public bool ResolveLocalizedValue(out string result)
        {
            string[] parts = key.Split(':');
            Assembly assembly = Assembly.Load(parts[0]);
            string resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(name => name.EndsWith("." + parts[1] + ".resources", StringComparison.Ordinal));
            result = resource == null ? null
                : new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly)
                    .GetString(parts[2], CultureInfo.CurrentUICulture);
            return result != null;
        }
    }
}
