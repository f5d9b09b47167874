/*
 * Runs a tray program that links locally attached cash registers, through the Fptr driver, to a
 * WebSocket server and prints what the server sends. A refresh (connectToKKM) reads the saved
 * driver settings, opens each register, fills KKMList and the combo box, starts the reconnect and
 * relogin timers and opens the socket; if no register answers, it retries every three minutes. On
 * open, and every minute after, each register is logged in under its hashed key, and loginResult
 * answers update the status shown on the form. Print commands arrive on the socket's thread and
 * run on the thread pool one at a time under a lock on KKMList; each result goes back as a
 * printStatus message. Work that touches the UI from other threads goes through the captured UI
 * context.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WebSocket4Net;
using Atol.Drivers10.Fptr;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using LorreTra.Properties;
using AutoUpdaterDotNET;

namespace LorreTra
{
    public partial class KKMOnlinerMain : Form
    {
        /// <summary>
        /// Appended to each register's serial number before hashing in setKKMInfo, so a register's
        /// key depends on both this string and the serial.
        /// </summary>
        private string MagicString = "MAGIC_STRING_PLACEHOLDER";

        // Объект содержащий информацию о подключенных кассах
        List<KKMItem> KKMList = new List<KKMItem>();

        // Настройки касс
        List<KKMSettings> KKMSettingsList;

        // Websocket соединение
        private WebSocket ServerConnection;

        // Таймер для переподключения к серверу
        System.Windows.Forms.Timer ServerConnectionReconnectTimer;

        // Таймер для релогина касс к серверу
        System.Windows.Forms.Timer KKMReloginTimer;

        // Таймер для проверки наличия обновления
        System.Windows.Forms.Timer CheckForUpdatesTimer;

        // Таймер для переподключения к кассам, если нет подключенных касс
        System.Windows.Forms.Timer NoKKMFoundTimer;

        // Проверка на выход из программы
        private bool isExit = false;

        // Статус подключения касс
        private bool connectedToKKM = false;

        // Время последней ошибки подключения к серверу
        private DateTime lastErrorDate = DateTime.MinValue;

        // Текущая версия приложения
        private string AppVersion;

        /// <summary>
        /// Set only by the manual update menu item and cleared by AutoUpdater_CheckForUpdateEvent
        /// after each answer.
        /// </summary>
        private bool manualCheckUpdate = false;

        // Идет обновление списка касс
        private bool updatingKKMList = false;

        // The UI thread's context, through which socket and pool threads reach it: under Mono the form's own
        // handle is made anew on minimize and restore, and BeginInvoke on the form throws while it has none.
        private SynchronizationContext uiContext;

        /// <summary>
        /// The form starts minimized to the tray; Load and Shown do the start-up work.
        /// </summary>
        public KKMOnlinerMain()
        {
            InitializeComponent();
            // ShowBalloon, the server error box and the login-result label all post or send
            // through this captured context, so it must be taken while on the UI thread that
            // builds the form.
            uiContext = SynchronizationContext.Current;
            // Mono's NotifyIcon and ContextMenuStrip ignore the container they are made with, so the form's
            // Dispose missed them, and their finalizers hung or crashed the end of the process.
            components.Add(notifyIcon);
            // Once in components, both are disposed by the Dispose in the designer file together
            // with the form.
            components.Add(contextMenuStrip1);
        }

        /// <summary>
        /// The URL comes from application settings; the answer arrives in
        /// AutoUpdater_CheckForUpdateEvent.
        /// </summary>
        private void checkForUpdates()
        {
            AutoUpdater.Start(Settings.Default.UpdateUrl);
        }

        private void KKMOnlinerMain_Load(object sender, EventArgs e)
        {
            // Mono raises Load again whenever it makes the form's handle anew; its work runs once a start.
            this.Load -= KKMOnlinerMain_Load;
            // The saved settings are read here once for start-up, and connectToKKM reads them
            // again on every refresh, so a change made elsewhere is picked up by the next refresh.
            KKMSettingsList = LoadKKMSettings();

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The file version of the running assembly is shown in the tray menu and the form,
            // sent with each login, and reported by a manual update check.
            AppVersion = myFileVersionInfo.FileVersion;

            AutoUpdater.ShowSkipButton = false;
            AutoUpdater.LetUserSelectRemindLater = false;
            // With this handler attached, the check's answer comes to this form rather than to the
            // library's own dialog, which is why the prompt and balloons are built there.
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;
            checkForUpdates();

            CheckForUpdatesTimer = new System.Windows.Forms.Timer();
            // 10800000 ms is 3 hours: 10800000 / 1000 / 60 / 60 = 3, so updates are checked at
            // start and then every three hours.
            CheckForUpdatesTimer.Interval = 10800000;
            CheckForUpdatesTimer.Tick += new EventHandler(CheckForUpdatesTimer_Tick);
            CheckForUpdatesTimer.Start();

            // Minimized just after Load: under a window manager, a minimize inside Load is undone when the window is mapped.
            this.BeginInvoke((MethodInvoker)(() => this.WindowState = FormWindowState.Minimized));
        }

        private void CheckForUpdatesTimer_Tick(object sender, EventArgs e)
        {
            checkForUpdates();
        }

        /// <summary>
        /// Only a manual check reports "latest version", and the flag is cleared after any answer,
        /// so that a later scheduled check stays silent.
        /// </summary>
        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // A null answer shows nothing; the manual flag is still cleared below.
            if (args != null)
            {
                if (args.IsUpdateAvailable)
                {
                    notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Доступно обновление Касса в Онлайне", ToolTipIcon.Info);

                        // ServiceNotification lets the question box appear even while the form
                        // itself is minimized and hidden from the taskbar.
                        if (MessageBox.Show("Установить обновленную версию Касса в Онлайне?", "Касса в Онлайне", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification).Equals(DialogResult.Yes))
                        {
                            try
                            {
                                // Any exception from the download is swallowed, so a failed update
                                // leaves the program running as it was.
                                AutoUpdater.DownloadUpdate();
                            }
                            catch (Exception) { }

                        }
                     
                }
                else
                {
                    // A scheduled check that finds no update stays silent; only the menu-driven
                    // check reports the version.
                    if (manualCheckUpdate)
                    {
                        notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Установлена последняя версия Касса в Онлайне.\r\nНомер версии: " + AppVersion, ToolTipIcon.Info);
                    }
                        
                }
            }
            manualCheckUpdate = false;
        }

        /// <summary>
        /// Refreshes the register list and, when any register answers, starts the server link.
        /// showBalloons is false only for the silent retries from NoKKMFoundTimer.
        /// </summary>
        public void connectToKKM(bool showBalloons = true)
        {
            try
            {
                // The driver's version is read from a fresh driver object; if making it or asking
                // it throws, the menu shows question marks instead of a number.
                toolStripTextBox1.Text = "Модуль v" + AppVersion + " / Драйвер v" + new Fptr().version();
            }
            catch (Exception)
            {
                toolStripTextBox1.Text = "Модуль v" + AppVersion + " / Драйвер ???";
            }
            

            // Settings are reread before the busy check, so even a refused refresh replaces
            // KKMSettingsList.
            KKMSettingsList = LoadKKMSettings();

            // A refresh already under way wins: this call warns and returns before the try, so the
            // finally below does not clear the flag the running refresh still owns.
            if(updatingKKMList)
            {
                notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Подождите, идет обновление списка подключенных касс", ToolTipIcon.Warning);
                return;
            }
                
            if (showBalloons)
                notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Обновляем список подключенных касс", ToolTipIcon.None);

            updatingKKMList = true;

            try
            {
                // An empty settings list skips the driver entirely and counts as no registers
                // found.
                if (KKMSettingsList.Count > 0)
                {
                    // The lock keeps print jobs on pool threads from using a driver while
                    // loadKKMList closes and replaces them.
                    lock (KKMList)
                        loadKKMList();

                    // The combo box gains an entry only for a register that passed CheckAndOpenKKM
                    // in setKKMInfo, so its count is the number of registers that answered.
                    if (KKMListBox.Items.Count > 0)
                    {
                        // Reconnect check every 10 seconds and relogin every minute. Both start
                        // only when at least one device answered, and replace the pair that an
                        // earlier refresh started.
                        ServerConnectionReconnectTimer?.Dispose();
                        ServerConnectionReconnectTimer = new System.Windows.Forms.Timer();
                        ServerConnectionReconnectTimer.Interval = 10000;
                        ServerConnectionReconnectTimer.Tick += new EventHandler(ServerConnectionReconnectTimer_Tick);
                        ServerConnectionReconnectTimer.Start();

                        KKMReloginTimer?.Dispose();
                        KKMReloginTimer = new System.Windows.Forms.Timer();
                        KKMReloginTimer.Interval = 60000;
                        KKMReloginTimer.Tick += new EventHandler(KKMReloginTimer_Tick);
                        KKMReloginTimer.Start();

                        // Tray clicks read this flag to choose between showing the form and
                        // running a new refresh.
                        this.connectedToKKM = true;

                        // Each successful refresh replaces the socket, so the registers just
                        // loaded are logged in through the Opened handler.
                        this.connectToServer();
                    }
                    else
                    {
                        // The settings exist but no register answered; the finally starts the
                        // retry timer.
                        this.connectedToKKM = false;

                        if (showBalloons)
                            notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Подключенные кассы не найдены", ToolTipIcon.Warning);
                    }
                }
                else
                {
                    this.connectedToKKM = false;

                    if (showBalloons)
                        notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Подключенные кассы не найдены", ToolTipIcon.Warning);
                }
            }
            catch (Exception)
            {
                // Any exception during the refresh, including one from a driver call, is treated
                // like no register found and leads to the same retry.
                this.connectedToKKM = false;
                if (showBalloons)
                    notifyIcon.ShowBalloonTip(3000, "Касса в Онлайне", "Подключенные кассы не найдены", ToolTipIcon.Warning);
            }
            finally
            {
                // The retry timer is made once and reused; starting it again after a silent retry
                // that still found nothing gives a new attempt every 180000 ms, which is 3
                // minutes.
                if(!this.connectedToKKM)
                {
                    if (NoKKMFoundTimer == null)
                    {
                        NoKKMFoundTimer = new System.Windows.Forms.Timer();
                        NoKKMFoundTimer.Interval = 180000;
                        NoKKMFoundTimer.Tick += new EventHandler(NoKKMFoundTimer_Tick);
                    }

                    NoKKMFoundTimer.Start();
                }
                    

                // Cleared on every path through the try, including an exception, so the next
                // refresh is not refused.
                updatingKKMList = false;
            }
        }

        /// <summary>
        /// The timer is stopped first, making it one-shot; connectToKKM starts it again only if
        /// this retry finds nothing.
        /// </summary>
        private void NoKKMFoundTimer_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Stop();

            connectToKKM(false);
        }

        /// <summary>
        /// Builds a fresh socket to the server URL from settings and opens it; logins follow in
        /// ServerConnection_Opened.
        /// </summary>
        private void connectToServer()
        {
            // A socket from an earlier connect is let go first, so that commands come in on one socket only.
            if (ServerConnection != null)
            {
                ServerConnection.Opened -= ServerConnection_Opened;
                ServerConnection.Error -= ServerConnection_Error;
                ServerConnection.MessageReceived -= ServerConnection_MessageReceived;
                ServerConnection.Close();
            }

            ServerConnection = new WebSocket4Net.WebSocket(Settings.Default.ServerUrl);
            ServerConnection.Security.AllowNameMismatchCertificate = false;
            // Certificates with a mismatched name or an untrusted chain are both refused.
            ServerConnection.Security.AllowUnstrustedCertificate = false;

            ServerConnection.AutoSendPingInterval = 10;
            // Automatic pings are enabled with an interval of 10 in the library's unit.
            ServerConnection.EnableAutoSendPing = true;

            ServerConnection.Opened += new EventHandler(ServerConnection_Opened);
            ServerConnection.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(ServerConnection_Error);
            ServerConnection.Closed += new EventHandler(ServerConnection_Closed);
            ServerConnection.MessageReceived += new EventHandler<MessageReceivedEventArgs>(ServerConnection_MessageReceived);
            // Open starts the connection; the handlers above report its outcome later, on the
            // library's threads.
            ServerConnection.Open();
        }

        /// <summary>
        /// Runs every 10 seconds once a register answered; a socket in the Closed or None state is
        /// replaced, while one that is connecting, open or closing is left alone.
        /// </summary>
        private void ServerConnectionReconnectTimer_Tick(object sender, EventArgs e)
        {
            if (ServerConnection != null)
            {
                if(ServerConnection.State == WebSocketState.Closed || ServerConnection.State == WebSocketState.None)
                    this.connectToServer();
            }
            else
                this.connectToServer();
        }

        /// <summary>
        /// Every 60 seconds, while the socket is open, each register is logged in again, so the
        /// server's loginResult answers keep the connection status current.
        /// </summary>
        private void KKMReloginTimer_Tick(object sender, EventArgs e)
        {
            if (ServerConnection != null)
            {
                if (ServerConnection.State == WebSocketState.Open)
                {
                    foreach (KKMItem item in KKMList)
                    {
                        ServerConnection.Send(JsonConvert.SerializeObject(
                            new ServerConnectionOutMessage("login", item)
                        ));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the socket's own thread. The server's message is read as an action name plus a
        /// data payload, which is parsed again into the type that action needs.
        /// </summary>
        void ServerConnection_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            ServerConnectionInMessage inMessage = JsonConvert.DeserializeObject<ServerConnectionInMessage>(e.Message);

            switch (inMessage.Action)
            {
                case "loginResult":
                    // The payload is parsed a second time into the login result type, which
                    // carries the key, the logged-in flag and the licence date.
                    ServerConnectionLoginResult loginResult = JsonConvert.DeserializeObject<ServerConnectionLoginResult>(inMessage.Data.ToString());

                    // Every item with this key is updated, in case more than one register has it.
                    foreach (KKMItem item in KKMList.FindAll(x => x.Key == loginResult.Key))
                    {

                        // The connected balloon appears only on a change from not connected to
                        // connected, so repeated successful relogins each minute stay quiet.
                        if (loginResult.LoggedIn && !item.IsConnectedToKIO)
                            ShowBalloon(3000, "Касса в Онлайне", "Касса " + item.ModelName + " подключена к \"Касса в Онлайне\"\r\nЛицензия до: " + loginResult.LicExpiresAt.ToShortDateString(), ToolTipIcon.None);
                        else
                            if (!loginResult.LoggedIn)
                            if (item.StatusUpdated == new DateTime())
                                ShowBalloon(3000, "Касса в Онлайне", "Касса " + item.ModelName + " не подключена к \"Касса в Онлайне\"" + (loginResult.LicExpiresAt.ToShortDateString() == "01.01.0001" ? "" : "\r\nЛицензия до: " + loginResult.LicExpiresAt.ToShortDateString() + " (истекла)"), ToolTipIcon.Warning);

                        // A failed login warns only while StatusUpdated still holds its default
                        // value, that is, on the first answer for the register; the licence line
                        // is left out when the date prints as 01.01.0001.
                        item.IsConnectedToKIO = loginResult.LoggedIn;
                        item.StatusUpdated = DateTime.Now;

                        // This handler does not run on the UI thread, so the label is updated
                        // through the UI thread's context. Only the device currently shown on the form changes it.
                        uiContext.Send(delegate
                        {
                            // Send waits for the UI thread to run this before the loop goes on to
                            // the next item.
                            if (loginResult.Key == KKMConnectKey.Text)
                                KKMIsConnectedToKIO.Text = item.IsConnectedToKIO ? "Да" : "Нет";
                        }, null);
                    }
                    break;
                case "receipt":
                    ShowBalloon(3000, "Касса в Онлайне", "Идет печать чека", ToolTipIcon.None);
                    // Printing runs on a pool thread so the socket thread is free again at once;
                    // printLocked makes jobs take turns.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        ServerConnectionReceiptResult receipt = JsonConvert.DeserializeObject<ServerConnectionReceiptResult>(inMessage.Data.ToString());

                        PrintReceiptResult Result = printLocked(() => printReceipt(receipt));

                        int attempt = 0;
                        // The first failure always leads to a retry. After each retry, driver
                        // error codes 1 or 2 count an attempt, and any other code sets attempt to
                        // 99 to stop. Worked case: a first failure and then code 2 every time
                        // gives 1 + 5 = 6 prints and 5 × 5 s = 25 s of waiting; a retry failing
                        // with code 3 ends the loop after 2 prints.
                        while (!Result.Success && attempt < 5)
                        {
                            Thread.Sleep(5000);
                            Result = printLocked(() => printReceipt(receipt));

                            if (Result.KKMErrorCode == 1 || Result.KKMErrorCode == 2)
                                attempt++;
                            else
                                attempt = 99;
                        }

                        if (Result.Success)
                            ShowBalloon(3000, "Касса в Онлайне", "Чек успешно напечатан", ToolTipIcon.None);
                        else
                            ShowBalloon(3000, "Касса в Онлайне", "При печати чека возникли проблемы: " + Result.ErrorAction + ", " + Result.KKMErrorMessage, ToolTipIcon.Warning);

                        // The server matches the status to its request by this id, copied from the
                        // incoming receipt.
                        Result.Id = receipt.Receipt.Id;

                        // The status goes out on the socket held at the moment of sending, which
                        // may be a newer one if a reconnect happened while printing.
                        ServerConnection.Send(JsonConvert.SerializeObject(
                            new ServerConnectionOutMessage("printStatus", Result)
                        ));

                    }, null);
                    break;
                case "x-report":
                    ShowBalloon(3000, "Касса в Онлайне", "Идет печать X отчета", ToolTipIcon.None);
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        ServerConnectionReportResult receiptReport = JsonConvert.DeserializeObject<ServerConnectionReportResult>(inMessage.Data.ToString());

                        // X, Z and status reports are tried once, with no retry loop.
                        PrintReceiptResult Result = printLocked(() => printXReport(receiptReport.Receipt));

                        if (Result.Success)
                            ShowBalloon(3000, "Касса в Онлайне", "X отчет успешно напечатан", ToolTipIcon.None);
                        else
                            ShowBalloon(3000, "Касса в Онлайне", "При печати X отчета возникли проблемы", ToolTipIcon.Warning);

                        Result.Id = receiptReport.Receipt.Id;

                        ServerConnection.Send(JsonConvert.SerializeObject(
                            new ServerConnectionOutMessage("printStatus", Result)
                        ));

                    }, null);
                    break;
                case "z-report":
                    ShowBalloon(3000, "Касса в Онлайне", "Идет печать Z отчета", ToolTipIcon.None);
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        ServerConnectionReportResult receiptReport = JsonConvert.DeserializeObject<ServerConnectionReportResult>(inMessage.Data.ToString());

                        PrintReceiptResult Result = printLocked(() => printZReport(receiptReport.Receipt));

                        if (Result.Success)
                            ShowBalloon(3000, "Касса в Онлайне", "Z отчет успешно напечатан", ToolTipIcon.None);
                        else
                            ShowBalloon(3000, "Касса в Онлайне", "При печати Z отчета возникли проблемы", ToolTipIcon.Warning);

                        Result.Id = receiptReport.Receipt.Id;

                        ServerConnection.Send(JsonConvert.SerializeObject(
                            new ServerConnectionOutMessage("printStatus", Result)
                        ));

                    }, null);
                    break;
                case "status":
                    ShowBalloon(3000, "Касса в Онлайне", "Идет печать отчета о состоянии кассы", ToolTipIcon.None);
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        ServerConnectionReportResult receiptReport = JsonConvert.DeserializeObject<ServerConnectionReportResult>(inMessage.Data.ToString());

                        PrintReceiptResult Result = printLocked(() => printKKMStatusReport(receiptReport.Receipt));

                        if (Result.Success)
                            ShowBalloon(3000, "Касса в Онлайне", "Отчет о состоянии касссы успешно напечатан", ToolTipIcon.None);
                        else
                            ShowBalloon(3000, "Касса в Онлайне", "При печати отчета о состоянии кассы возникли проблемы", ToolTipIcon.Warning);

                        Result.Id = receiptReport.Receipt.Id;

                        ServerConnection.Send(JsonConvert.SerializeObject(
                            new ServerConnectionOutMessage("printStatus", Result)
                        ));
                    }, null);
                    break;
            }
        }

        /// <summary>
        /// Runs one print with the registers to itself: a register's driver takes no calls from two threads
        /// at once, and a refresh closes the drivers and lists them anew.
        /// </summary>
        private PrintReceiptResult printLocked(Func<PrintReceiptResult> print)
        {
            // lock is re-entrant for its owner thread, so printReceipt can call printZReport
            // inside the same lock without blocking itself.
            lock (KKMList)
                return print();
        }

        /// <summary>
        /// Shows a balloon asked for by a socket or pool thread on the UI thread: under Mono a balloon is a
        /// window, and windows made off the UI thread corrupt its drawing and hang the program.
        /// </summary>
        void ShowBalloon(int timeout, string title, string text, ToolTipIcon icon) =>
            uiContext.Post(_ => notifyIcon.ShowBalloonTip(timeout, title, text, icon), null);

        void ServerConnection_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on the library's thread. The first error is always shown, and later ones only after
        /// more than 60 * 6 = 360 minutes; for example, errors at 10:00 and 12:00 show one box, and
        /// an error at 16:01 shows a second.
        /// </summary>
        void ServerConnection_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (this.lastErrorDate == DateTime.MinValue || (DateTime.Now - this.lastErrorDate).TotalMinutes > 60 * 6)
            {
                this.lastErrorDate = DateTime.Now;
                // Post does not wait, so the socket's thread is not held while the box is open.
                uiContext.Post(_ => MessageBox.Show("Ошибка подключения к серверу Касса в Онлайне: " + e.Exception.Message, "Касса в Онлайне"), null);
            }

        }


        /// <summary>
        /// The login goes through the socket that raised the event, one message per register in
        /// KKMList, each serialized together with the register's details.
        /// </summary>
        void ServerConnection_Opened(object sender, EventArgs e)
        {
            foreach (KKMItem item in KKMList)
            {
                ((WebSocket)sender).Send(JsonConvert.SerializeObject(
                    new ServerConnectionOutMessage("login", item)
                ));
            }
        }

        /// <summary>
        /// Finds the register by key, checks or reopens it, then runs report twice, with 5 and then
        /// 6 set for parameter 65546; success is returned once the check passes.
        /// </summary>
        private PrintReceiptResult printKKMStatusReport(ServerConnectionReceipt receipt)
        {
            KKMItem KKMInfo;

            // A key that no loaded register has gives a failure whose step is named
            // "KKMList.Exists", with no driver error code.
            if (KKMList.Exists(x => x.Key == receipt.Key))
                KKMInfo = KKMList.Find(x => x.Key == receipt.Key);
            else
                return new PrintReceiptResult(false, 0, 0, "KKM not found", "KKMList.Exists", false, false);

            // A failure returns the driver's error code and description together with the name of
            // the step that failed, as do the later failures in these methods.
            string Status = CheckAndOpenKKM(KKMInfo.KKM);

            if (Status != "OK")
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), Status, false, false);

            KKMInfo.KKM.setParam(65546, 5u);
            KKMInfo.KKM.report();

            KKMInfo.KKM.setParam(65546, 6u);
            KKMInfo.KKM.report();

            return new PrintReceiptResult(true, 0, 0, "", "", false, false);
        }

        private PrintReceiptResult printXReport(ServerConnectionReceipt receipt)
        {
            KKMItem KKMInfo;

            if (KKMList.Exists(x => x.Key == receipt.Key))
                KKMInfo = KKMList.Find(x => x.Key == receipt.Key);
            else
                return new PrintReceiptResult(false, 0, 0, "KKM not found", "KKMList.Exists", false, false);

            string Status = CheckAndOpenKKM(KKMInfo.KKM);

            if (Status != "OK")
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), Status, false, false);

            KKMInfo.KKM.setParam(65587, 15u);
            KKMInfo.KKM.queryData();

            // A nonzero value read after this query leads to cancelReceipt before anything else is
            // printed.
            if (KKMInfo.KKM.getParamInt(65545) != 0u)
            {
                if (KKMInfo.KKM.cancelReceipt() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.cancelReceipt()", false, false);
            }

            // An empty cashier name is replaced with "Кассир"; the cashier's INN is sent as given.
            KKMInfo.KKM.setParam(1021, (receipt.cashier == "") ? "Кассир" : receipt.cashier);
            KKMInfo.KKM.setParam(1203, receipt.cashierINN);

            if (KKMInfo.KKM.operatorLogin() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.operatorLogin()", false, false);

            KKMInfo.KKM.setParam(65546, 1u);

            if (KKMInfo.KKM.report() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.report()", false, false);

            return new PrintReceiptResult(true, 0, 0, "", "", false, false);
        }

        /// <summary>
        /// Runs report with 0 set for parameter 65546 after the same check, cancel and cashier
        /// login as the X report. openSession defaults to false; when true, openShift follows and
        /// is confirmed by checkDocumentClosed.
        /// </summary>
        private PrintReceiptResult printZReport(ServerConnectionReceipt receipt, bool openSession = false)
        {
            KKMItem KKMInfo;

            if (KKMList.Exists(x => x.Key == receipt.Key))
                KKMInfo = KKMList.Find(x => x.Key == receipt.Key);
            else
                return new PrintReceiptResult(false, 0, 0, "KKM not found", "KKMList.Exists", false, false);

            bool sessionOpened = false;
            bool sessionClosed = false;


            string Status = CheckAndOpenKKM(KKMInfo.KKM);

            if (Status != "OK")
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), Status, false, false);

            KKMInfo.KKM.setParam(65587, 15u);
            KKMInfo.KKM.queryData();

            if (KKMInfo.KKM.getParamInt(65545) != 0u)
            {
                if (KKMInfo.KKM.cancelReceipt() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.cancelReceipt()", false, false);
            }

            KKMInfo.KKM.setParam(1021, (receipt.cashier == "" ? "Кассир" : receipt.cashier));
            KKMInfo.KKM.setParam(1203, receipt.cashierINN);

            if (KKMInfo.KKM.operatorLogin() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.operatorLogin()", false, false);

            KKMInfo.KKM.setParam(65546, 0u);

            if (KKMInfo.KKM.report() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.report()", false, false);


            // sessionClosed becomes true only after checkDocumentClosed confirms the report, so an
            // earlier failure reports no shift closed.
            if (KKMInfo.KKM.checkDocumentClosed() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.checkDocumentClosed()", false, false);

            sessionClosed = true;

            // Failures after this point return the flags reached so far, so the server can tell a
            // closed shift from a reopened one.
            if (openSession)
            {
                if (KKMInfo.KKM.openShift() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.openShift()", sessionOpened, sessionClosed);


                if (KKMInfo.KKM.checkDocumentClosed() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.checkDocumentClosed()", sessionOpened, sessionClosed);

                sessionOpened = true;
            }


            return new PrintReceiptResult(true, 0, 0, "", "", sessionOpened, sessionClosed);
        }

        /// <summary>
        /// Печать чека на кассе
        /// </summary>
        private PrintReceiptResult printReceipt(ServerConnectionReceiptResult receipt)
        {
            // Prints one receipt: device check, cancel of an open document, shift check with a Z
            // report when needed, cashier login, receipt header, one registration per item, one
            // payment per nonzero amount, then close.
            KKMItem KKMInfo;

            if (KKMList.Exists(x => x.Key == receipt.Receipt.Key))
                KKMInfo = KKMList.Find(x => x.Key == receipt.Receipt.Key);
            else
                return new PrintReceiptResult(false, 0, 0, "KKM not found", "KKMList.Exists", false, false);

            bool sessionOpened = false;
            bool sessionClosed = false;

            string Status = CheckAndOpenKKM(KKMInfo.KKM);

            if (Status != "OK")
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), Status, false, false);

            KKMInfo.KKM.setParam(65587, 15u);
            KKMInfo.KKM.queryData();

            if (KKMInfo.KKM.getParamInt(65545) != 0u)
            {
                if (KKMInfo.KKM.cancelReceipt() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.cancelReceipt()", false, false);
            }

            KKMInfo.KKM.setParam(65622, 7u);
            KKMInfo.KKM.queryData();

            // The value read from 65592 after this query picks the case: 0 marks sessionOpened, 2
            // runs a Z report and marks both flags, and any other value marks neither.
            KKMInfo.KKM.setParam(65587, 14u);
            KKMInfo.KKM.queryData();

            uint shiftStatus = KKMInfo.KKM.getParamInt(65592);
            if (shiftStatus == 0u)
            {
                sessionOpened = true;
            }
            else if (shiftStatus == 2u)
            {
                sessionClosed = true;
                sessionOpened = true;
                // printZReport repeats the device check, the document cancel and the cashier login
                // on its own. The login below therefore has to come after it, so that this
                // receipt's cashier is the one logged in. A failed Z report ends the receipt with
                // its own result, which reports no shift closed.
                PrintReceiptResult zReport = printZReport(receipt.Receipt);
                if (!zReport.Success)
                    return zReport;
            }

            KKMInfo.KKM.setParam(1021, (receipt.Receipt.cashier == "" ? "Кассир" : receipt.Receipt.cashier));
            KKMInfo.KKM.setParam(1203, receipt.Receipt.cashierINN);

            if (KKMInfo.KKM.operatorLogin() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.operatorLogin()", sessionOpened, sessionClosed);


            // Only these four type names set parameter 65545; any other type leaves it unset here.
            switch (receipt.Receipt.Type)
            {
                case "cash_in":
                    KKMInfo.KKM.setParam(65545, 1u);
                    break;
                case "return_cash_in":
                    KKMInfo.KKM.setParam(65545, 2u);
                    break;
                case "cash_out":
                    KKMInfo.KKM.setParam(65545, 4u);
                    break;
                case "return_cash_out":
                    KKMInfo.KKM.setParam(65545, 5u);
                    break;
            }

            // The flag for 65572 is set only when isElectronic is 1 and an email or phone is
            // present.
            if (receipt.Receipt.isElectronic == 1)
            {
                if (receipt.Receipt.clientEmail != "" || receipt.Receipt.clientTel != "")
                {
                    KKMInfo.KKM.setParam(65572, true);
                }
            }

            // An email takes precedence over a phone for tag 1008; with both empty, nothing is
            // set.
            if (receipt.Receipt.clientEmail != "")
                KKMInfo.KKM.setParam(1008, receipt.Receipt.clientEmail);
            else
                if (receipt.Receipt.clientTel != "")
                KKMInfo.KKM.setParam(1008, receipt.Receipt.clientTel);

            if (KKMInfo.KKM.openReceipt() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.openReceipt()", sessionOpened, sessionClosed);

            foreach (ServerConnectionReceiptItem item in receipt.Items)
            {
                // Agent types map to 1, 2, 4, 8, 16, 32 and 64; an unknown or missing type stays
                // -1 and skips the whole agent block.
                int agentType = -1;
                switch (item.AgentType)
                {
                    case "BANK_PAYING_AGENT":
                        agentType = 1;
                        break;
                    case "BANK_PAYING_SUBAGENT":
                        agentType = 2;
                        break;
                    case "PAYING_AGENT":
                        agentType = 4;
                        break;
                    case "PAYING_SUBAGENT":
                        agentType = 8;
                        break;
                    case "ATTORNEY":
                        agentType = 16;
                        break;
                    case "COMMISSION_AGENT":
                        agentType = 32;
                        break;
                    case "ANOTHER":
                        agentType = 64;
                        break;
                }

                if (agentType != -1)
                {
                    // Настройка информации об агенте
                    KKMInfo.KKM.setParam(1171, item.SuplierPhone);
                    KKMInfo.KKM.setParam(1225, item.SuplierName);

                    // Формирование TLV
                    KKMInfo.KKM.utilFormTlv();
                    // utilFormTlv packs the supplier phone and name set just above into one byte
                    // array, which is then attached under 1224 with the agent type and the
                    // supplier INN.
                    byte[] Attributes = KKMInfo.KKM.getParamByteArray(65624);


                    // Установка информации об агенте
                    KKMInfo.KKM.setParam(1222, (double)agentType);
                    KKMInfo.KKM.setParam(1224, Attributes);
                    KKMInfo.KKM.setParam(1226, item.SuplierInn);
                }

                // An unknown or missing tax type falls back to 6, the same value as "NO".
                int taxType = 6;
                switch (item.TaxType)
                {
                    case "DEPARTMENT":
                        taxType = 0;
                        break;
                    case "VAT18":
                        taxType = 1;
                        break;
                    case "VAT10":
                        taxType = 2;
                        break;
                    case "VAT118":
                        taxType = 3;
                        break;
                    case "VAT110":
                        taxType = 4;
                        break;
                    case "VAT0":
                        taxType = 5;
                        break;
                    case "NO":
                        taxType = 6;
                        break;
                    case "VAT20":
                        taxType = 7;
                        break;
                    case "VAT120":
                        taxType = 8;
                        break;
                }

                KKMInfo.KKM.setParam(65631, item.Title);
                KKMInfo.KKM.setParam(65632, item.Price);
                KKMInfo.KKM.setParam(65633, item.Quantity);
                KKMInfo.KKM.setParam(65569, (double)taxType);
                KKMInfo.KKM.setParam(65568, (double)item.Department);

                try
                {
                    // An exception from this one setting is ignored, so the item is still
                    // registered.
                    KKMInfo.KKM.setParam(65851, 255u);
                }
                catch (Exception)
                {

                }
                KKMInfo.KKM.setParam(1212, (double)item.PaymentSubject);
                KKMInfo.KKM.setParam(1214, (double)item.PaymentType);

                // The first item the driver rejects ends the receipt with that failure; later
                // items are not sent.
                if (KKMInfo.KKM.registration() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.registration()", sessionOpened, sessionClosed);
            }

            // Each positive amount becomes its own payment call, with the kind set to 0 to 4 in
            // the order cash, electronic, prepaid, credit, other; amounts of zero or less send
            // nothing.
            if (receipt.Receipt.amountCash > 0)
            {
                KKMInfo.KKM.setParam(65564, 0u);
                KKMInfo.KKM.setParam(65565, receipt.Receipt.amountCash);

                if (KKMInfo.KKM.payment() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.payment()", sessionOpened, sessionClosed);
            }

            if (receipt.Receipt.amountElectronically > 0)
            {
                KKMInfo.KKM.setParam(65564, 1u);
                KKMInfo.KKM.setParam(65565, receipt.Receipt.amountElectronically);

                if (KKMInfo.KKM.payment() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.payment()", sessionOpened, sessionClosed);
            }

            if (receipt.Receipt.amountPrepaid > 0)
            {
                KKMInfo.KKM.setParam(65564, 2u);
                KKMInfo.KKM.setParam(65565, receipt.Receipt.amountPrepaid);

                if (KKMInfo.KKM.payment() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.payment()", sessionOpened, sessionClosed);
            }

            if (receipt.Receipt.amountCredit > 0)
            {
                KKMInfo.KKM.setParam(65564, 3u);
                KKMInfo.KKM.setParam(65565, receipt.Receipt.amountCredit);

                if (KKMInfo.KKM.payment() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.payment()", sessionOpened, sessionClosed);
            }

            if (receipt.Receipt.amountOther > 0)
            {
                KKMInfo.KKM.setParam(65564, 4u);
                KKMInfo.KKM.setParam(65565, receipt.Receipt.amountOther);

                if (KKMInfo.KKM.payment() != 0)
                    return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.payment()", sessionOpened, sessionClosed);
            }

            if (KKMInfo.KKM.closeReceipt() != 0)
                return new PrintReceiptResult(false, 0, KKMInfo.KKM.errorCode(), KKMInfo.KKM.errorDescription(), "KKM.closeReceipt()", sessionOpened, sessionClosed);

            KKMInfo.KKM.setParam(65622, 5u);
            KKMInfo.KKM.fnQueryData();


            // After closing, an FN query is read and its value from 65598 is returned as the
            // second field of the successful result.
            return new PrintReceiptResult(true, (int)KKMInfo.KKM.getParamInt(65598), 0, "", "", sessionOpened, sessionClosed);
        }

        /// <summary>
        /// Установка информации о кассе на форме
        /// </summary>
        private void setKKMInfo(int KKMIndex, bool addToList)
        {
            // Opens or reuses the driver for settings entry KKMIndex, reads the register's
            // identity from it and shows it on the form; with addToList true it also adds the
            // register to the combo box and KKMList.
            IFptr KKM;

            // A driver already in KKMList for this serial is reused, so a selection change does
            // not open a second driver; during a refresh KKMList was just cleared, so a new one is
            // always made.
            if(!KKMList.Exists(x => x.SerialNumber == KKMSettingsList[KKMIndex].SerialNumber))
            {
                KKM = new Fptr();
                KKM.setSettings(KKMSettingsList[KKMIndex].Settings);
            }
            else
            {
                KKM = KKMList.Find(x => x.SerialNumber == KKMSettingsList[KKMIndex].SerialNumber).KKM;
            }

            string Status = CheckAndOpenKKM(KKM);
            // A register that fails the check is skipped silently: it gets no combo entry and no
            // KKMList item.
            if (Status != "OK")
                return;

            KKM.setParam(65587, 0u);
            KKM.queryData();
            string SerialNumber = KKM.getParamString(65559);
            string ModelName = KKM.getParamString(65603);

            KKM.setParam(65587, 2u);
            KKM.setParam(65609, 1u);
            KKM.queryData();
            string FNExpiration = KKM.getParamString(65604);

            KKM.setParam(65587, 2u);
            KKM.setParam(65609, 0u);
            KKM.queryData();
            string FNVersionLatest = KKM.getParamString(65604);

            KKM.setParam(65587, 2u);
            KKM.setParam(65609, 4u);
            KKM.queryData();
            string FNFFDVersion = KKM.getParamString(65604);

            KKM.readModelFlags();
            bool Is54FZ = KKM.getParamBool(65715);

            // SHA1Hash turns serial plus MagicString into 40 lowercase hex characters, two per
            // byte of the 20-byte hash; this key identifies the register to the server.
            string currentKKMKey = SHA1Hash(SerialNumber + MagicString);

            if (addToList)
            {
                // The entry reads model, №serial, then the saved name in brackets.
                KKMListBox.Items.Add(ModelName + ", №" + SerialNumber + " (" + KKMSettingsList[KKMIndex].Name + ")");


                if (!KKMList.Exists(x => x.Key == currentKKMKey))
                {
                    // KKMItem keeps the open driver; a second register with the same key gets a
                    // combo entry but no second item.
                    KKMList.Add(new KKMItem(KKM)
                    {
                        Name = KKMSettingsList[KKMIndex].Name,
                        Key = currentKKMKey,
                        ModelName = ModelName,
                        Index = KKMIndex,
                        SerialNumber = SerialNumber,
                        AppVersion = AppVersion,
                        DriverVersion = "10",
                        DriverFullVersion = KKM.version()
                    });
                }
            }


            KKMModel.Text = ModelName;
            KKMSerialNumber.Text = SerialNumber;
            KKMConnectKey.Text = currentKKMKey;
            KKMIs54FZ.Text = Is54FZ ? "Да" : "Нет";

            this.KVO_Version.Text = "Модуль v" + AppVersion + " / Драйвер v" + KKM.version();
            toolStripTextBox1.Text = "Модуль v" + AppVersion + " / Драйвер v" + KKM.version();


  
            // A default StatusUpdated, year 1, means no loginResult has arrived for this register
            // yet, so "..." is shown instead of Да or Нет.
            if (KKMList.Find(x => x.Key == currentKKMKey).StatusUpdated.Year == 1)
                KKMIsConnectedToKIO.Text = "...";
            else
                KKMIsConnectedToKIO.Text = KKMList.Find(x => x.Key == currentKKMKey).IsConnectedToKIO ? "Да" : "Нет";

        }

        /// <summary>
        /// Runs under the KKMList lock taken in connectToKKM. Every open driver is closed before
        /// the lists are emptied, so no driver is left open after a refresh.
        /// </summary>
        private void loadKKMList()
        {
            for (int i = 0; i < KKMList.Count; i++)
                KKMList[i].KKM.close();

            KKMList.Clear();
            KKMListBox.Items.Clear();

            if (KKMSettingsList.Count > 0)
            {
                for (int i = 0; i < KKMSettingsList.Count; i++)
                {
                    setKKMInfo(i, true);
                }

                // Setting index 0 raises SelectedIndexChanged, which calls setKKMInfo again on
                // this thread; the lock it takes is already held here and lock is re-entrant, so
                // it does not block.
                if(KKMListBox.Items.Count > 0)
                    KKMListBox.SelectedIndex = 0;
            }
        }

        private void KKMListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo box lists the devices in KKMList's order, and each keeps its settings index,
            // which differs from its position once loadKKMList skipped a device.
            lock (KKMList)
                setKKMInfo(KKMList[KKMListBox.SelectedIndex].Index, false);
        }

        /// <summary>
        /// ToString("x2") gives two lowercase hex digits per byte, joined with no separator.
        /// </summary>
        private static string SHA1Hash(string input) =>
            string.Join("", new System.Security.Cryptography.SHA1Managed()
                .ComputeHash(Encoding.UTF8.GetBytes(input))
                .Select(b => b.ToString("x2")));

        /// <summary>
        /// Closing from the title bar only minimizes; the program ends only through the exit menu
        /// item, which sets isExit first.
        /// </summary>
        private void KKMOnlinerMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!isExit)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
            }
        }

        private void ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            isExit = true;
            Close();

        }

        /// <summary>
        /// If no register is connected, a refresh runs first, and the form is shown only if that
        /// refresh found one.
        /// </summary>
        private void ToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (connectedToKKM)
            {
                showForm();
            }
            else
            {
                connectToKKM();
                if (connectedToKKM)
                {
                    showForm();
                }
            }
        }

        private void KKMOnlinerMain_Resize(object sender, EventArgs e)
        {
            // A minimized form leaves the taskbar and stays reachable from the tray icon.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
            }
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (connectedToKKM)
            {
                showForm();
            }
            else
            {
                connectToKKM();
                if (connectedToKKM)
                {
                    showForm();
                }
            }
        }

        /// <summary>
        /// Undoes both effects of minimizing.
        /// </summary>
        private void showForm()
        {
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
        }

        private void KKMOnlinerMain_Shown(object sender, EventArgs e)
        {
            // Minimizes before the refresh, so the balloons and any dialogs that follow appear
            // over a form already in the tray.
            this.WindowState = FormWindowState.Minimized;
            connectToKKM();
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // The flag lets AutoUpdater_CheckForUpdateEvent report "latest version" for this check
            // only.
            manualCheckUpdate = true;
            checkForUpdates();
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            connectToKKM();
        }

        /// <summary>
        /// Saves KKMSettingsList as a BinaryFormatter blob in Base64 in application settings. A
        /// null or empty list returns early, so saved settings are never overwritten with an empty
        /// list.
        /// </summary>
        private void SaveKKMSettings()
        {
            if (KKMSettingsList == null)
                return;

            if (KKMSettingsList.Count == 0)
                return;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, KKMSettingsList);
                memoryStream.Position = 0;

                byte[] buffer = new byte[memoryStream.Length];

                // The stream was rewound to 0 above, so this reads the whole serialized blob into
                // a buffer of its exact length.
                memoryStream.Read(buffer, 0, buffer.Length);

                LorreTra.Properties.Settings.Default.KKMSettings = Convert.ToBase64String(buffer);
                LorreTra.Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Reverses SaveKKMSettings; an empty stored string gives an empty list, which connectToKKM
        /// treats as no registers.
        /// </summary>
        private List<KKMSettings> LoadKKMSettings()
        {
            // Upgrade copies settings from a previous version's user config; the flag is cleared
            // and saved so this happens only on the first run of a new version.
            if (LorreTra.Properties.Settings.Default.UpdateSettings)
            {
                LorreTra.Properties.Settings.Default.Upgrade();
                LorreTra.Properties.Settings.Default.UpdateSettings = false;
                LorreTra.Properties.Settings.Default.Save();
            }

            if (LorreTra.Properties.Settings.Default.KKMSettings == "")
            {
                return new List<KKMSettings>();
            }
            else
            {
                using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(LorreTra.Properties.Settings.Default.KKMSettings)))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    return (List<KKMSettings>)binaryFormatter.Deserialize(memoryStream);
                }
            }
        }

        /// <summary>
        /// Returns "OK" or the name of the step that failed. A failed status query closes and
        /// reopens the driver and queries again once.
        /// </summary>
        private string CheckAndOpenKKM(IFptr KKM)
        {
            KKM.setParam(65587, 41u);
            if (KKM.queryData() != 0)
            {
                KKM.close();

                if (KKM.open() != 0)
                    return "KKM.open()";

                KKM.setParam(65587, 41u);
                if (KKM.queryData() != 0)
                    return "KKM.queryData()";
            }

            return "OK";
        }

        private void toolStripMenuItem5_Click(object sender, EventArgs e)
        {
            KKMListForm kkmListForm = new KKMListForm(this);
            // ShowDialog blocks this form until the dialog closes; the dialog gets this form as
            // its argument.
            kkmListForm.ShowDialog();
        }
    }


}
