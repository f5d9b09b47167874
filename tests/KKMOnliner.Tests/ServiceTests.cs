/*
 * Sends receipts, reports and login results to the running program, either through the shared
 * ServiceHost or directly with ProgramHost.Receive. Each test then checks the print status the
 * service gets back and the lines printed under each register's serial. Each register is an Fptr
 * on a port the test names, so the printed lines follow Fptr's formats. Register lets a test open,
 * age or watch a register's state between messages. Receipt, Item and Report build the messages,
 * and the fixed fields of Item show up in every printed item line as секция 0, предмет 1 and
 * способ 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Atol.Drivers10.Fptr;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorreTra.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// One service is shared by every test, and each test tells its answers apart by receipt
        /// id.
        /// </summary>
        static readonly ServiceHost Service = ProgramHost.Service;

        /// <summary>
        /// A cash_in receipt with cash and electronic payments, empty contacts and cashier Иванов,
        /// sent to the register that owns the given key.
        /// </summary>
        static object Receipt(int id, string key, double cash, double card, params object[] items) => new
        {
            Action = "receipt",
            Data = new
            {
                Receipt = new { id, type = "cash_in", amount_cash = cash, amount_electronically = card, client_email = "", client_tel = "", cashier = "Иванов", cashierINN = "", connection_key = key },
                Items = items
            }
        };

        /// <summary>
        /// payment_type 4, payment_subject 1 and department 0 are printed by Fptr.registration as
        /// способ 4, предмет 1 and секция 0. The supplier fields reach the register only when
        /// agent_type is set.
        /// </summary>
        static object Item(string title, double price, double quantity, string tax, string agent = null) => new
        {
            title, price, quantity, tax_type_name = tax, payment_type = 4, payment_subject = 1, department = 0,
            agent_type = agent, suplier_name = "ООО Поставщик", suplier_phone = "+79990000000", suplier_inn = "7700000000"
        };

        /// <summary>The register stand-in's state for a port.</summary>
        static object Register(string port) =>
            ((IDictionary)typeof(Fptr).GetField("Registers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))[port];

        /// <summary>
        /// Report actions carry only an id, an empty cashier and the key.
        /// </summary>
        static object Report(string action, int id, string key) => new { Action = action, Data = new { Receipt = new { id, cashier = "", connection_key = key } } };

        [Fact]
        public void LoginResultShowsTheServiceStatusAndItsBalloon()
        {
            using (ProgramHost app = new ProgramHost("LOG1"))
            {
                string key = app.Connect("KKT-LOG1");
                // The service first refuses the login, and both the status field and a balloon
                // show the refusal.
                ProgramHost.Until(() => app.Text("KKMIsConnectedToKIO") == "Нет", "the refusal was not shown");
                Assert.True(app.Balloon("Касса ККТ-заглушка не подключена к \"Касса в Онлайне\""));

                // As while Mono makes the form's handle anew: the form has none when the message comes.
                app.Ui(() => typeof(Control).GetMethod("DestroyHandle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Form, null));
                // A login accepted with a license expiry turns the status to Да and adds the
                // expiry, written day first, to the balloon.
                app.Receive(new { Action = "loginResult", Data = new { Key = key, LoggedIn = true, LicExpiresAt = new DateTime(2027, 3, 1) } });
                Assert.Equal("Да", app.Text("KKMIsConnectedToKIO"));
                Assert.True(app.Balloon("Касса ККТ-заглушка подключена к \"Касса в Онлайне\"\r\nЛицензия до: 01.03.2027"));

                // A later refusal turns the status back to Нет.
                app.Receive(new { Action = "loginResult", Data = new { Key = key, LoggedIn = false } });
                Assert.Equal("Нет", app.Text("KKMIsConnectedToKIO"));
            }
        }

        [Fact]
        public void ReceiptPrintsOnTheRegisterWithItsKeyAndAnswersPrintStatus()
        {
            using (ProgramHost app = new ProgramHost("REC1", "REC2"))
            {
                string key = app.Connect("KKT-REC2");
                // Worked example: 12.50 x 2 = 25.00 plus 49.99 gives a total of 74.99. Paid 50 in
                // cash and 24.99 electronically, also 74.99, so the change is 0.00. VAT20 maps to
                // НДС 20% and VAT10 to НДС 10%.
                Service.Send(Receipt(101, key, 50, 24.99, Item("Хлеб", 12.5, 2, "VAT20"), Item("Молоко", 49.99, 1, "VAT10")));

                JObject status = Service.Status(101);
                Assert.True((bool)status["Success"]);
                // The shift this receipt opened took document 1, so the receipt itself is document
                // 2.
                Assert.Equal(2, (int)status["receiptNumber"]);
                // isOpenSession is true because this receipt opened shift 1.
                Assert.True((bool)status["isOpenSession"]);
                Assert.False((bool)status["isCloseSession"]);
                Assert.Equal(new[]
                {
                    "ОТКРЫТИЕ СМЕНЫ №1, ФД №1, КАССИР Иванов",
                    "КАССОВЫЙ ЧЕК, ПРИХОД, ФД №2, КАССИР Иванов",
                    "Хлеб: 12.50 x 2 = 25.00, НДС 20%, секция 0, предмет 1, способ 4",
                    "Молоко: 49.99 x 1 = 49.99, НДС 10%, секция 0, предмет 1, способ 4",
                    "ИТОГ 74.99", "НАЛИЧНЫМИ 50.00", "ЭЛЕКТРОННЫМИ 24.99", "СДАЧА 0.00"
                }, ProgramHost.Printed("KKT-REC2"));
                // Nothing reached REC1, because the key alone picks the register.
                Assert.Empty(ProgramHost.Printed("KKT-REC1"));

                // An X report asked for while a long receipt prints waits for it, and doesn't cancel it through the same driver.
                object register = Register("REC2");
                // 3000 items at 1.00, paid 3000 in cash, keep the receipt open long enough to send
                // the X report in the middle of it.
                app.Receive(Receipt(102, key, 3000, 0, Enumerable.Range(0, 3000).Select(i => Item("T" + i, 1, 1, "NO")).ToArray()));
                // A non-zero ReceiptType means the receipt is open on the register.
                Assert.True(SpinWait.SpinUntil(() => (uint)register.GetType().GetField("ReceiptType").GetValue(register) != 0, 20000), "the receipt was not opened");
                app.Receive(Report("x-report", 103, key));
                Assert.True((bool)Service.Status(102)["Success"]);
                Assert.True((bool)Service.Status(103)["Success"]);
                Assert.DoesNotContain("ЧЕК АННУЛИРОВАН", ProgramHost.Printed("KKT-REC2"));
            }
        }

        [Fact]
        public void ReceiptCancelsAReceiptLeftOpenAndClosesAnExpiredShiftFirst()
        {
            using (ProgramHost app = new ProgramHost("SES1"))
            {
                string key = app.Connect("KKT-SES1");
                // Only 50 of 100 is paid, so closeReceipt fails with code 9 and the receipt stays
                // open on the register.
                Service.Send(Receipt(201, key, 50, 0, Item("Хлеб", 100, 1, "VAT20")));
                JObject shortPaid = Service.Status(201);
                Assert.False((bool)shortPaid["Success"]);
                Assert.Equal("KKM.closeReceipt()", (string)shortPaid["ErrorAction"]);

                // The shift opened by the first receipt is made older than 24 hours.
                object register = Register("SES1");
                // With the shift opened 25 hours ago, the register's shift state reads 2, which
                // openReceipt refuses with code 7.
                register.GetType().GetField("ShiftOpened").SetValue(register, (DateTime?)DateTime.Now.AddHours(-25));

                Service.Send(Receipt(202, key, 100, 0, Item("Хлеб", 100, 1, "VAT20")));
                JObject status = Service.Status(202);
                Assert.True((bool)status["Success"]);
                Assert.True((bool)status["isOpenSession"]);
                Assert.True((bool)status["isCloseSession"]);
                // The open receipt is cancelled, shift 1 is closed by a Z report and shift 2 is
                // opened, all before the receipt prints.
                Assert.Matches("ЧЕК АННУЛИРОВАН\nZ-ОТЧЕТ, ЗАКРЫТИЕ СМЕНЫ №1[^\n]*\nОТКРЫТИЕ СМЕНЫ №2[^\n]*\nКАССОВЫЙ ЧЕК, ПРИХОД", string.Join("\n", ProgramHost.Printed("KKT-SES1")));
            }
        }

        [Fact]
        public void ReportsPrintOnTheRegisterAndAnswerPrintStatus()
        {
            using (ProgramHost app = new ProgramHost("REP1"))
            {
                string key = app.Connect("KKT-REP1");
                // No shift is open yet, so the Z report fails in report() with code 8.
                Service.Send(Report("z-report", 301, key));
                Assert.Equal("KKM.report()", (string)Service.Status(301)["ErrorAction"]);

                Service.Send(Receipt(302, key, 10, 0, Item("Хлеб", 10, 1, "VAT20")));
                Assert.True((bool)Service.Status(302)["Success"]);
                Service.Send(Report("x-report", 303, key));
                Assert.True((bool)Service.Status(303)["Success"]);
                Service.Send(Report("z-report", 304, key));
                Assert.True((bool)Service.Status(304)["isCloseSession"]);
                // status prints the settlement-state report and then the register information, as
                // the pattern below expects.
                Service.Send(Report("status", 305, key));
                Assert.True((bool)Service.Status(305)["Success"]);
                Service.Send(Receipt(306, key, 10, 0, Item("Хлеб", 10, 1, "VAT20")));
                // isOpenSession is true again, because the Z report closed shift 1 and this
                // receipt opened shift 2.
                Assert.True((bool)Service.Status(306)["isOpenSession"]);

                // The X report names the cashier Кассир, although Report sends an empty cashier.
                Assert.Matches("X-ОТЧЕТ, СМЕНА №1 открыта, КАССИР Кассир\nZ-ОТЧЕТ, ЗАКРЫТИЕ СМЕНЫ №1[^\n]*\nОТЧЕТ О СОСТОЯНИИ РАСЧЕТОВ[^\n]*\nИНФОРМАЦИЯ О ККТ[^\n]*\nОТКРЫТИЕ СМЕНЫ №2",
                    string.Join("\n", ProgramHost.Printed("KKT-REP1")));
            }
        }

        [Fact]
        public void ReceiptMapsAgentsTaxesPaymentsAndTheClientContact()
        {
            using (ProgramHost app = new ProgramHost("RUL1"))
            {
                string key = app.Connect("KKT-RUL1");
                // The first nine tax names map to Fptr's TaxNames in order. VAT99 is unknown and
                // is printed as без НДС.
                string[] taxes = { "DEPARTMENT", "VAT18", "VAT10", "VAT118", "VAT110", "VAT0", "NO", "VAT20", "VAT120", "VAT99" };
                // The first seven agent names become the bits 1 to 64 on the agent line. An empty
                // name, null or AGENT gives no agent line at all.
                string[] agents = { "BANK_PAYING_AGENT", "BANK_PAYING_SUBAGENT", "PAYING_AGENT", "PAYING_SUBAGENT", "ATTORNEY", "COMMISSION_AGENT", "ANOTHER", "", null, "AGENT" };
                Service.Send(new
                {
                    Action = "receipt",
                    Data = new
                    {
                        Receipt = new
                        {
                            id = 401, type = "return_cash_in", is_electronic = 1, amount_cash = 0, amount_electronically = 5, amount_prepaid = 3, amount_credit = 2,
                            amount_other = -1, client_email = "a@b.ru", client_tel = "+79001112233", cashier = "Иванов", connection_key = key
                        },
                        Items = Enumerable.Range(0, 10).Select(i => Item("T" + i, 1, 1, taxes[i], agents[i])).ToArray()
                    }
                });
                Assert.True((bool)Service.Status(401)["Success"]);
                Service.Send(new
                {
                    Action = "receipt",
                    Data = new
                    {
                        Receipt = new { id = 402, type = "cash_out", amount_cash = 1, client_email = "", client_tel = "+79001112233", cashier = "Иванов", connection_key = key },
                        Items = new[] { Item("T", 1, 1, "NO") }
                    }
                });
                Assert.True((bool)Service.Status(402)["Success"]);

                string[] printed = ProgramHost.Printed("KKT-RUL1");
                string[] taxNames = { "по секции", "НДС 18%", "НДС 10%", "НДС 18/118", "НДС 10/110", "НДС 0%", "без НДС", "НДС 20%", "НДС 20/120", "без НДС" };
                for (int i = 0; i < 10; i++)
                    Assert.Contains("T" + i + ": 1.00 x 1 = 1.00, " + taxNames[i] + ", секция 0, предмет 1, способ 4", printed);
                // Each agent line carries the supplier INN, then the TLV of 1171 (the phone) and
                // 1225 (the name), which Fptr.ReadTlv reads back in that order.
                Assert.Equal(new[] { 1, 2, 4, 8, 16, 32, 64 }.Select(bit => "  агент " + bit + ", ИНН поставщика 7700000000, 1171: +79990000000, 1225: ООО Поставщик"),
                    printed.Where(line => line.StartsWith("  агент")));
                // The payment lines keep their order: those of receipt 401, then the cash line of
                // receipt 402. No line starts with ИНОЙ.
                Assert.Equal(new[] { "ЭЛЕКТРОННЫМИ 5.00", "ПРЕДОПЛАТА 3.00", "КРЕДИТ 2.00", "НАЛИЧНЫМИ 1.00" },
                    printed.Where(line => new[] { "НАЛИЧНЫМИ", "ЭЛЕКТРОННЫМИ", "ПРЕДОПЛАТА", "КРЕДИТ", "ИНОЙ" }.Any(line.StartsWith)));
                // Receipt 401 is electronic and shows the email even though it also has a phone.
                // Receipt 402 is not electronic and shows the phone under ПОКУПАТЕЛЬ.
                Assert.Equal(new[] { "ЭЛЕКТРОННЫЙ ЧЕК: a@b.ru", "ПОКУПАТЕЛЬ: +79001112233" }, printed.Where(line => line.Contains(": a@b.ru") || line.Contains(": +7900111")));
                Assert.Contains(printed, line => line.StartsWith("КАССОВЫЙ ЧЕК, ВОЗВРАТ ПРИХОДА"));
                Assert.Contains(printed, line => line.StartsWith("КАССОВЫЙ ЧЕК, РАСХОД"));
            }
        }

        [Fact]
        public void FailedPrintIsRetriedOnlyWhileTheDriverCodeIs1Or2()
        {
            using (ProgramHost app = new ProgramHost("TRY1"))
            {
                string key = app.Connect("KKT-TRY1");
                Stopwatch watch = Stopwatch.StartNew();
                // An unknown key is answered KKM not found only after 4.5 to 20 seconds, so the
                // program keeps looking for the register for a while before giving up.
                app.Receive(Receipt(501, "no-such-key", 10, 0, Item("Хлеб", 10, 1, "VAT20")));
                JObject missing = Service.Status(501);
                Assert.Equal("KKM not found", (string)missing["KKMErrorMessage"]);
                Assert.InRange(watch.Elapsed.TotalSeconds, 4.5, 20);

                // The register is unplugged: its port is gone and the driver closed.
                app.Ui(() =>
                {
                    // The first item in KKMList is TRY1. After close, the next call returns code
                    // 1, and reopening with no port then returns code 2.
                    IFptr kkm = app.Field<List<KKMItem>>("KKMList")[0].KKM;
                    kkm.setSettings("");
                    kkm.close();
                });
                watch.Restart();
                Service.Send(Receipt(502, key, 10, 0, Item("Хлеб", 10, 1, "VAT20")));
                JObject unplugged = Service.Status(502, 90);
                Assert.Equal("KKM.open()", (string)unplugged["ErrorAction"]);
                Assert.Equal(2, (int)unplugged["KKMErrorCode"]);
                // At least 24.5 seconds passed, which shows the failed print was retried while the
                // codes stayed 1 or 2, before KKM.open() was reported with code 2.
                Assert.InRange(watch.Elapsed.TotalSeconds, 24.5, 90);
            }
        }
    }
}
