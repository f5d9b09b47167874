/*
 * Checks the program's register list dialog and its register window, starting each test through
 * ProgramHost with registers saved on the ports it names. Every register is answered by the Fptr
 * class, so port ADD1 reports serial KKT-ADD1 and model ККТ-заглушка, and these are the values the
 * asserts compare. Dialogs and message boxes are driven by ProgramHost, and form state is read
 * through its Ui helper. Until polls for each change, because adding, deleting and refreshing make
 * the program reconnect. The last test calls the dialog's loader directly to see how it treats a
 * saved list of the wrong type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LorreTra.Properties;
using WebSocket4Net;
using Xunit;

namespace LorreTra.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void AddSavesAndListsTheRegisterAndReconnects()
        {
            using (ProgramHost app = new ProgramHost())
            {
                Form dialog = app.OpenRegisterDialog();
                app.Add(dialog, "ADD1", "");

                ProgramHost.Until(() => app.Rows(dialog).Length == 1, "the register was not listed");
                // The columns are name, model and serial. The serial is KKT- followed by the
                // upper-cased port, as Fptr.open builds it.
                Assert.Equal(new[] { "Новая касса", "ККТ-заглушка", "KKT-ADD1" }, app.Rows(dialog)[0]);
                // Adding a register also makes the program reconnect. Its list then holds one
                // entry in the form model, №serial (name).
                ProgramHost.Until(() => app.Listed.Length == 1, "the program did not reconnect");
                Assert.Equal("ККТ-заглушка, №KKT-ADD1 (Новая касса)", app.Listed[0]);
                app.Answer(dialog, DialogResult.Cancel);
            }
            // Reloaded once the program has ended, since a reload also drops the test's service address.
            Settings.Default.Reload();
            // A non-empty saved string shows that the new register was written to the user
            // settings, not only shown in the dialog.
            Assert.NotEqual("", Settings.Default.KKMSettings);
        }

        [Fact]
        public void AddRefusesARegisterListedAlreadyAndAPortWithNoRegister()
        {
            // DUP is saved before the program starts, so adding the same port again must be
            // refused.
            using (ProgramHost app = new ProgramHost("DUP"))
            {
                Form dialog = app.OpenRegisterDialog();
                app.Add(dialog, "DUP", null);
                Assert.Equal("Эта касса уже подключена!", app.WaitMessage(out Form box));
                app.Answer(box, DialogResult.OK);

                app.Add(dialog, "", null);
                // An empty port makes Fptr.open fail with code 2, and the message shows that code
                // followed by Errors[2].
                Assert.Equal("Ошибка добавления кассы: 2. Нет связи с ККТ: порт не задан", app.WaitMessage(out box));
                app.Answer(box, DialogResult.OK);

                // Neither refused add left a row behind, so only the saved DUP register is listed.
                Assert.Single(app.Rows(dialog));
                app.Answer(dialog, DialogResult.Cancel);
            }
        }

        [Fact]
        public void DeleteRemovesTheSelectedRegisterAfterTheQuestion()
        {
            using (ProgramHost app = new ProgramHost("DEL1", "DEL2"))
            {
                Form dialog = app.OpenRegisterDialog();
                // With no row selected, Delete only asks for a selection and removes nothing.
                app.Press(dialog, "Удалить");
                Assert.Equal("Выберите кассу!", app.WaitMessage(out Form box));
                app.Answer(box, DialogResult.OK);

                // The first row, DEL1, is selected before deleting, so DEL2 is the register that
                // should remain.
                app.Ui(() => ProgramHost.Controls(dialog).OfType<ListView>().Single().Items[0].Selected = true);
                app.Press(dialog, "Удалить");
                Assert.Equal("Вы действительно хотите удалить эту кассу?", app.WaitMessage(out box));
                // Deletion happens only after the question is answered Yes.
                app.Answer(box, DialogResult.Yes);

                ProgramHost.Until(() => app.Rows(dialog).Length == 1, "the register was not deleted");
                Assert.Equal("KKT-DEL2", app.Rows(dialog)[0][2]);
                // Deleting also makes the program reconnect, and the remaining register keeps the
                // name Касса DEL2 it was saved under.
                ProgramHost.Until(() => app.Listed.Length == 1, "the program did not reconnect");
                Assert.Equal("ККТ-заглушка, №KKT-DEL2 (Касса DEL2)", app.Listed[0]);
                app.Answer(dialog, DialogResult.Cancel);
            }
        }

        [Fact]
        public void ConnectedRegistersWindowShowsTheRegisterPickedInTheList()
        {
            // The register on the empty port doesn't answer, so the list holds the other two.
            using (ProgramHost app = new ProgramHost("WIN1", "", "WIN2"))
            {
                // Hidden from the taskbar as once minimized, which shows only under a window manager. Under Mono each
                // change of ShowInTaskbar makes the handle anew and raises Load again; its work is done once a start.
                Timer updates = app.Ui(() => app.Field<Timer>("CheckForUpdatesTimer"));
                app.Ui(() => app.Form.ShowInTaskbar = false);
                // toolStripMenuItem2 brings the hidden window back, and ShowInTaskbar turning true
                // marks that it is shown.
                app.Click("toolStripMenuItem2");
                ProgramHost.Until(() => app.Ui(() => app.Form.ShowInTaskbar), "the window was not shown");
                Assert.Same(updates, app.Ui(() => app.Field<Timer>("CheckForUpdatesTimer")));
                // Index 0 of the list is WIN1, so the window shows its model, serial and connect
                // key. Да for KKMIs54FZ follows from Fptr.readModelFlags, which always sets its
                // flag.
                Assert.Equal("ККТ-заглушка", app.Text("KKMModel"));
                Assert.Equal("KKT-WIN1", app.Text("KKMSerialNumber"));
                Assert.Equal(app.Key("KKT-WIN1"), app.Text("KKMConnectKey"));
                Assert.Equal("Да", app.Text("KKMIs54FZ"));

                // Picking index 1 switches every field to WIN2, because the empty port never
                // entered the list.
                app.Ui(() => app.Field<ComboBox>("KKMListBox").SelectedIndex = 1);
                Assert.Equal("KKT-WIN2", app.Text("KKMSerialNumber"));
                Assert.Equal(app.Key("KKT-WIN2"), app.Text("KKMConnectKey"));
            }
        }

        [Fact]
        public void RefreshRereadsTheSavedRegisters()
        {
            using (ProgramHost app = new ProgramHost("REF1"))
            {
                app.Connect("KKT-REF1");
                // The timer and the socket are captured before the refresh, so these exact
                // instances can be checked afterwards.
                Timer relogin = app.Ui(() => app.Field<Timer>("KKMReloginTimer"));
                WebSocket socket = app.Field<WebSocket>("ServerConnection");
                // REF2 is saved while the program runs, so only the refresh on toolStripMenuItem4
                // can bring it in.
                ProgramHost.Save("REF1", "REF2");
                app.Click("toolStripMenuItem4");
                ProgramHost.Until(() => app.Listed.Length == 2, "the list was not refreshed");
                // The new register comes second, after REF1.
                Assert.Equal("ККТ-заглушка, №KKT-REF2 (Касса REF2)", app.Listed[1]);

                // The refresh replaces the relogin timer and the socket; the old ones would log in and take commands twice.
                Assert.False(app.Ui(() => relogin.Enabled));
                ProgramHost.Until(() => socket.State == WebSocketState.Closed, "the old socket was not closed");
            }
        }

        [Fact]
        public void RegisterDialogRefusesASavedListHoldingAnotherType()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // A list of Version values is valid serialized data, but it is not a list of the
                // type the dialog loads.
                new BinaryFormatter().Serialize(stream, new List<Version> { new Version(1, 0) });
                Settings.Default.KKMSettings = Convert.ToBase64String(stream.ToArray());
            }
            // The dialog is built with a null argument and never shown; LoadKKMSettings is called
            // on it directly.
            using (KKMListForm dialog = new KKMListForm(null))
            {
                // Reflection wraps the loader's exception in TargetInvocationException, so the
                // refusal itself is read from InnerException.
                TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() =>
                    typeof(KKMListForm).GetMethod("LoadKKMSettings", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, null));
                Assert.IsType<SerializationException>(refused.InnerException);
            }
        }
    }
}
