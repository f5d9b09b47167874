// REPLACEMENT for the AutoUpdater.NET package (namespace AutoUpdaterDotNET), which the registry here
// doesn't serve. It holds only the members the program calls: it reads an update XML (an <item> with
// <version> and <url>), compares the version with the calling program's, and downloads and starts the file.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
    }

    public static class AutoUpdater
    {
        static Uri downloadUrl;

        /// <summary>Kept for the caller: the replacement shows no dialog of its own.</summary>
        public static bool ShowSkipButton { get; set; }
        public static bool LetUserSelectRemindLater { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Fetches the XML off the calling thread and raises CheckForUpdateEvent back on it, with null when
        /// the XML can't be fetched or read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(string appCast)
        {
            Version installed = Assembly.GetCallingAssembly().GetName().Version;
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Run(() =>
            {
                UpdateInfoEventArgs args = null;
                try
                {
                    Uri xmlUrl = new Uri(appCast);
                    XElement item = XDocument.Parse(new WebClient().DownloadString(xmlUrl)).Root;
                    downloadUrl = new Uri(xmlUrl, (string)item.Element("url"));
                    args = new UpdateInfoEventArgs { IsUpdateAvailable = new Version((string)item.Element("version")) > installed };
                }
                catch (Exception) { }
                context.Post(_ => CheckForUpdateEvent?.Invoke(args), null);
            });
        }

        /// <summary>Downloads the file named by the last XML into the temp folder and starts it.</summary>
        public static void DownloadUpdate()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(downloadUrl.LocalPath));
            new WebClient().DownloadFile(downloadUrl, file);
            Process.Start(file);
        }
    }
}
