/*
 * Stand-in for AutoUpdater.NET, which no registry here serves: Start is the one member the launcher
 * calls, and it does the whole job before it returns. It reads the appcast at appCastUrl,
 *   <item><version>1.2.0.0</version><url>https://host/setup.exe</url></item>
 * (url may be relative to the appcast); when that version is newer than installedVersion it downloads
 * the file at url into a temporary folder named after the application and starts it, otherwise it
 * starts exePath. Any failure (no server, a bad appcast, no program at exePath) throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public static void Start(string appCastUrl, string appName, Version installedVersion, string exePath)
        {
            using HttpClient client = new HttpClient();
            using Stream appCast = Get(client, new Uri(appCastUrl));
            XElement item = XDocument.Load(appCast).Root.DescendantsAndSelf("item")
                .FirstOrDefault() ?? throw new InvalidDataException("The appcast has no item.");
            Version version = Version.Parse((string)item.Element("version")
                ?? throw new InvalidDataException("The appcast's item has no version."));
            if (version.CompareTo(installedVersion) > 0)
            {
                Uri url = new Uri(new Uri(appCastUrl), (string)item.Element("url")
                    ?? throw new InvalidDataException("The appcast's item has no url."));
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), appName)).FullName;
                string file = Path.Combine(folder, Path.GetFileName(url.LocalPath));
                using (Stream download = Get(client, url))
                using (FileStream stream = File.Create(file))
                {
                    download.CopyTo(stream);
                }
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            else
            {
                Process.Start(exePath);
            }
        }

        private static Stream Get(HttpClient client, Uri url)
        {
            HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
            return response.EnsureSuccessStatusCode().Content.ReadAsStream();
        }
    }
}
