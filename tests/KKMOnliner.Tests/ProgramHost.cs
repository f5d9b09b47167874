using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using AutoUpdaterDotNET;
using LorreTra.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorreTra.Tests
{
    /// <summary>
    /// Shows the program's main form on a UI thread, as Program.Main does, with registers saved on the
    /// driver stand-in's ports and the service stand-in as its server. Modal dialogs are answered from
    /// the test thread through Application.OpenForms.
    /// </summary>
    sealed class ProgramHost : IDisposable
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        public static readonly ServiceHost Service = new ServiceHost();
        static readonly StringWriter printed = new StringWriter();

        public KKMOnlinerMain Form { get; private set; }

        /// <summary>One UI thread for the whole run, since Mono's X11 driver copes badly with many.</summary>
        static readonly Control loop = StartLoop();

        static ProgramHost()
        {
            // The register stand-in prints to standard output, and the program runs on a Russian desktop.
            Console.SetOut(TextWriter.Synchronized(printed));
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
        }

        static Control StartLoop()
        {
            Control marshal = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return marshal;
        }

        public ProgramHost(params string[] ports)
        {
            Settings.Default["ServerUrl"] = Service.Url;
            Settings.Default["UpdateUrl"] = new Uri(Path.Combine(Path.GetTempPath(), "no-such-update.xml")).AbsoluteUri;
            // As after the first start: its Upgrade reloads the settings, which would drop the addresses set here.
            Settings.Default.UpdateSettings = false;
            Save(ports);
            ManualResetEventSlim shown = new ManualResetEventSlim();
            loop.Invoke((Action)(() =>
            {
                Form = new KKMOnlinerMain();
                Form.Shown += (s, e) => shown.Set();
                Form.Show();
            }));
            Assert.True(shown.Wait(30000), "the main form was not shown");
        }

        /// <summary>Saves one register a port, as the register dialog stores them.</summary>
        public static void Save(params string[] ports)
        {
            List<KKMSettings> list = ports.Select(port => new KKMSettings("Касса " + port, "ККТ-заглушка", "KKT-" + port, "", port)).ToList();
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, list);
                Settings.Default.KKMSettings = list.Count == 0 ? "" : Convert.ToBase64String(stream.ToArray());
            }
            Settings.Default.Save();
        }

        public T Ui<T>(Func<T> action) => (T)loop.Invoke(action);
        public void Ui(Action action) => loop.Invoke(action);
        public T Field<T>(string name) => (T)typeof(KKMOnlinerMain).GetField(name, Private).GetValue(Form);
        public string[] Listed => Ui(() => Field<ComboBox>("KKMListBox").Items.Cast<string>().ToArray());
        public string Text(string control) => Ui(() => Field<Control>(control).Text);

        /// <summary>Clicks a menu item without waiting, since it may open a modal dialog.</summary>
        public void Click(string menuItem) => loop.BeginInvoke((Action)(() => Field<ToolStripMenuItem>(menuItem).PerformClick()));

        /// <summary>Hands a server message to the program's handler on this thread, as the socket does on its own.</summary>
        public void Receive(object message) =>
            typeof(KKMOnlinerMain).GetMethod("ServerConnection_MessageReceived", Private)
                .Invoke(Form, new object[] { null, new MessageReceivedEventArgs(JsonConvert.SerializeObject(message)) });

        /// <summary>The connection key the program sends for a serial number.</summary>
        public string Key(string serial) =>
            string.Concat(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(serial + Field<string>("MagicString"))).Select(b => b.ToString("x2")));

        /// <summary>Waits until the register has logged in to the service stand-in, and returns its key.</summary>
        public string Connect(string serial)
        {
            string key = Key(serial);
            Service.Wait(line => line.StartsWith("{\"Action\":\"login\"") && line.Contains(key));
            return key;
        }

        public Form WaitForm(Func<Form, bool> match)
        {
            Form found = null;
            Until(() => (found = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(match))) != null, "no such window");
            return found;
        }

        /// <summary>Waits for a message box and returns its text.</summary>
        public string WaitMessage(out Form box)
        {
            box = WaitForm(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            return (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
        }

        public bool Balloon(string text)
        {
            try
            {
                WaitForm(f => f.GetType().Name == "BalloonWindow" && f.Text == text);
                return true;
            }
            catch (Xunit.Sdk.TrueException) { return false; }
        }

        /// <summary>Presses the button with that text in a window, without waiting for what it opens.</summary>
        public void Press(Form window, string text) =>
            loop.BeginInvoke((Action)(() => Controls(window).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick()));

        public void Answer(Form box, DialogResult result)
        {
            Ui(() => box.DialogResult = result);
            Until(() => !Ui(() => box.Visible), "the window did not close");
        }

        public static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        public Form OpenRegisterDialog()
        {
            Click("toolStripMenuItem5");
            return WaitForm(f => f is KKMListForm && f.Visible);
        }

        public string[][] Rows(Form dialog) =>
            Ui(() => Controls(dialog).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                .Select(row => row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray());

        /// <summary>"Добавить": picks the port in the driver's dialog and, unless name is null, names the register.</summary>
        public void Add(Form dialog, string port, string name)
        {
            Press(dialog, "Добавить");
            Form properties = WaitForm(f => f.Text == "Свойства драйвера ККТ" && f.Visible);
            Ui(() => Controls(properties).OfType<TextBox>().Single().Text = port);
            Press(properties, "OK");
            if (name == null)
                return;
            Form input = WaitForm(f => f.Text == "Название кассы:" && f.Visible);
            Ui(() => Controls(input).OfType<TextBox>().Single().Text = name);
            Press(input, "OK");
        }

        /// <summary>Lines the register stand-in printed for this serial number.</summary>
        public static string[] Printed(string serial) =>
            printed.ToString().Split('\n').Where(line => line.StartsWith("[" + serial + "] ")).Select(line => line.Substring(serial.Length + 3).TrimEnd('\r')).ToArray();

        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, what);
                Thread.Sleep(100);
            }
        }

        public bool Ended => Form.IsDisposed;

        /// <summary>
        /// Closes the program as "Выход" does. The UI thread goes on for the next test, so the form's timers
        /// are stopped and its handler leaves the updater's static event, as the end of the process would.
        /// </summary>
        public void Dispose()
        {
            Ui(() =>
            {
                typeof(KKMOnlinerMain).GetField("isExit", Private).SetValue(Form, true);
                Form.Close();
                foreach (FieldInfo timer in typeof(KKMOnlinerMain).GetFields(Private).Where(f => f.FieldType == typeof(Timer)))
                    (timer.GetValue(Form) as Timer)?.Stop();
            });
            AutoUpdater.CheckForUpdateEvent -= (CheckForUpdateEventHandler)Delegate.CreateDelegate(typeof(CheckForUpdateEventHandler), Form, "AutoUpdater_CheckForUpdateEvent");
        }
    }

    /// <summary>
    /// The service stand-in, started once for the test run on a free port of 127.0.0.1; it ends when the
    /// test run's end closes its input.
    /// </summary>
    sealed class ServiceHost
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();
        public string Url { get; }

        public ServiceHost()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dll = typeof(ServiceHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ServiceDll").Value;
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Url = "ws://127.0.0.1:" + port + "/";
            Wait(line => line.StartsWith("listening"));
        }

        /// <summary>Types a message on the stand-in's input, with non-ASCII text escaped.</summary>
        public void Send(object message) =>
            process.StandardInput.WriteLine(JsonConvert.SerializeObject(message, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii }));

        public string Wait(Func<string, bool> match, int seconds = 20)
        {
            string found = null;
            ProgramHost.Until(() => { lock (lines) return (found = lines.FirstOrDefault(match)) != null; }, "the service stand-in logged no such line", seconds);
            return found;
        }

        /// <summary>The printStatus the program sent for a request Id.</summary>
        public JObject Status(int id, int seconds = 20) =>
            (JObject)JObject.Parse(Wait(line => line.StartsWith("{\"Action\":\"printStatus\"") && line.Contains("\"Id\":" + id + ","), seconds))["Data"];
    }
}
