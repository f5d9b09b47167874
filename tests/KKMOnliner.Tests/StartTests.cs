using System.Windows.Forms;
using Xunit;

namespace LorreTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsEachSavedRegisterAndLogsItIn()
        {
            using (ProgramHost app = new ProgramHost("START"))
            {
                Assert.Equal(new[] { "ККТ-заглушка, №KKT-START (Касса START)" }, app.Listed);
                app.Connect("KKT-START");
            }
        }

        [Fact]
        public void StartWithNoSavedRegisterListsNoneAndWaitsToRetry()
        {
            using (ProgramHost app = new ProgramHost())
            {
                Assert.Empty(app.Listed);
                Assert.True(app.Balloon("Подключенные кассы не найдены"));
                Assert.True(app.Ui(() => app.Field<Timer>("NoKKMFoundTimer").Enabled));
            }
        }

        [Fact]
        public void ClosingTheWindowHidesItAndExitEndsTheProgram()
        {
            using (ProgramHost app = new ProgramHost())
            {
                // Without a window manager the minimized state doesn't show, so this checks that it stays open.
                app.Ui(() => app.Form.Close());
                Assert.False(app.Ui(() => app.Form.IsDisposed));
                Assert.False(app.Ended);

                // The tray icon and its menu must go with the form: left to their finalizers, they hang Mono's exit.
                bool iconDisposed = false;
                app.Ui(() => app.Field<NotifyIcon>("notifyIcon").Disposed += (s, e) => iconDisposed = true);
                app.Click("toolStripMenuItem1");
                ProgramHost.Until(() => app.Ended, "Выход did not close the program");
                Assert.True(iconDisposed, "the tray icon was not disposed");
                Assert.True(app.Ui(() => app.Field<ContextMenuStrip>("contextMenuStrip1").IsDisposed), "the tray menu was not disposed");
            }
        }
    }
}
