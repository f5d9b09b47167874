/*
 * Drives the running program through ProgramHost to test the manual update check. Each test
 * publishes an update feed in a fresh temp folder, points the UpdateUrl setting at it, clicks
 * toolStripMenuItem3, and then checks the balloon or prompt that follows.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LorreTra.Properties;
using Xunit;

namespace LorreTra.Tests
{
    public class UpdateTests
    {
        /// <summary>Writes an update XML naming an update file beside it, and points UpdateUrl at it.</summary>
        static string Publish(string version, string file)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, file), "update");
            File.WriteAllText(Path.Combine(folder, "update.xml"), "<item><version>" + version + "</version><url>" + file + "</url></item>");
            // AbsoluteUri turns the local path into a file URI for the UpdateUrl setting.
            Settings.Default["UpdateUrl"] = new Uri(Path.Combine(folder, "update.xml")).AbsoluteUri;
            // The returned path is in the temp root, not in the new folder, and the second test
            // waits for the download to appear there.
            return Path.Combine(Path.GetTempPath(), file);
        }

        [Fact]
        public void ManualCheckSaysTheInstalledVersionIsTheLatest()
        {
            using (ProgramHost app = new ProgramHost())
            {
                // Publishing the assembly's own version means the feed offers nothing newer.
                string version = typeof(KKMOnlinerMain).Assembly.GetName().Version.ToString();
                Publish(version, "same.kkmupdate");
                app.Click("toolStripMenuItem3");
                Assert.True(app.Balloon("Установлена последняя версия Касса в Онлайне.\r\nНомер версии: " + version));
            }
        }

        [Fact]
        public void ManualCheckOffersANewerVersionAndYesDownloadsIt()
        {
            using (ProgramHost app = new ProgramHost())
            {
                string downloaded = Publish("99.0.0.0", Guid.NewGuid() + ".kkmupdate");
                app.Click("toolStripMenuItem3");
                Assert.Equal("Установить обновленную версию Касса в Онлайне?", app.WaitMessage(out Form box));
                app.Answer(box, DialogResult.Yes);
                ProgramHost.Until(() => File.Exists(downloaded), "the update file was not downloaded");
            }
        }
    }
}
