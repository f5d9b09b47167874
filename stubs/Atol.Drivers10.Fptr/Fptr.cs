// STAND-IN for the cash register driver (Atol.Drivers10.Fptr) and for the registers behind it, which
// can't be had here. It holds only the members the program calls. The settings string is the port a
// register sits on; each port is one register, whose state lives for the process and is shared by every
// Fptr on that port. What a register prints goes to standard output, one line at a time.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Atol.Drivers10.Fptr
{
    public interface IFptr
    {
        string version();
        int setSettings(string settings);
        string getSettings();
        int showProperties(uint parentType, IntPtr parent);
        int open();
        int close();
        void setParam(int paramId, uint value);
        void setParam(int paramId, string value);
        void setParam(int paramId, double value);
        void setParam(int paramId, bool value);
        void setParam(int paramId, byte[] value);
        string getParamString(int paramId);
        uint getParamInt(int paramId);
        bool getParamBool(int paramId);
        byte[] getParamByteArray(int paramId);
        int errorCode();
        string errorDescription();
        int queryData();
        int fnQueryData();
        int readModelFlags();
        int utilFormTlv();
        int operatorLogin();
        int openShift();
        int openReceipt();
        int registration();
        int payment();
        int closeReceipt();
        int cancelReceipt();
        int checkDocumentClosed();
        int report();
    }

    public class Fptr : IFptr
    {
        const string ModelName = "ККТ-заглушка";

        static readonly string[] Errors = { "Ошибок нет", "Соединение с ККТ не установлено", "Нет связи с ККТ: порт не задан",
            "Неверный тип запроса", "Чек уже открыт", "Чек не открыт", "Неверный тип чека", "Смена превысила 24 часа",
            "Смена закрыта", "Сумма оплаты меньше итога чека", "Смена уже открыта" };
        static readonly string[] TaxNames = { "по секции", "НДС 18%", "НДС 10%", "НДС 18/118", "НДС 10/110", "НДС 0%",
            "без НДС", "НДС 20%", "НДС 20/120" };
        static readonly string[] PaymentNames = { "НАЛИЧНЫМИ", "ЭЛЕКТРОННЫМИ", "ПРЕДОПЛАТА", "КРЕДИТ", "ИНОЙ ФОРМОЙ" };
        static readonly Dictionary<uint, string> ReceiptTypes = new Dictionary<uint, string> {
            { 1, "ПРИХОД" }, { 2, "ВОЗВРАТ ПРИХОДА" }, { 4, "РАСХОД" }, { 5, "ВОЗВРАТ РАСХОДА" } };

        class Register
        {
            public string Serial;
            public DateTime? ShiftOpened;
            public int ShiftNumber, LastDocument;
            public string Cashier = "";
            public uint ReceiptType;
            public string Contact;
            public bool Electronic;
            public List<string> Lines = new List<string>();
            public double Total;
            public List<KeyValuePair<uint, double>> Payments = new List<KeyValuePair<uint, double>>();
        }

        static readonly Dictionary<string, Register> Registers = new Dictionary<string, Register>();

        string port = "";
        Register register;
        int lastError;
        readonly Dictionary<int, object> input = new Dictionary<int, object>();
        readonly Dictionary<int, object> output = new Dictionary<int, object>();

        /// <summary>
        /// The version is fixed here, while the Atol driver reports the version of the library that
        /// is installed.
        /// </summary>
        public string version() => "10.0.0";
        /// <summary>
        /// The whole trimmed string becomes the port name, while the Atol driver reads this string
        /// as JSON settings.
        /// </summary>
        public int setSettings(string settings) { port = (settings ?? "").Trim(); return 0; }
        public string getSettings() => port;

        /// <summary>Asks for the register's port; closing the dialog keeps the one set before.</summary>
        public int showProperties(uint parentType, IntPtr parent)
        {
            using (Form form = new Form { Text = "Свойства драйвера ККТ", ClientSize = new Size(260, 70), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                TextBox portBox = new TextBox { Name = "Port", Text = port, Location = new Point(60, 10), Width = 190 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(175, 40) };
                form.Controls.AddRange(new Control[] { new Label { Text = "Порт:", Location = new Point(10, 13), AutoSize = true }, portBox, ok });
                form.AcceptButton = ok;
                if (form.ShowDialog() == DialogResult.OK)
                    port = portBox.Text.Trim();
            }
            return 0;
        }

        public int open()
        {
            if (port == "")
                return Done(2);
            lock (Registers)
            {
                if (!Registers.TryGetValue(port, out register))
                    Registers[port] = register = new Register { Serial = "KKT-" + port.ToUpperInvariant() };
            }
            return Done(0);
        }

        public int close() { register = null; return Done(0); }

        public void setParam(int paramId, uint value) => input[paramId] = value;
        public void setParam(int paramId, string value) => input[paramId] = value;
        public void setParam(int paramId, double value) => input[paramId] = value;
        public void setParam(int paramId, bool value) => input[paramId] = value;
        public void setParam(int paramId, byte[] value) => input[paramId] = value;

        public string getParamString(int paramId) => output.TryGetValue(paramId, out object value) ? value as string ?? "" : "";
        public uint getParamInt(int paramId) => output.TryGetValue(paramId, out object value) ? Convert.ToUInt32(value) : 0u;
        public bool getParamBool(int paramId) => output.TryGetValue(paramId, out object value) && value is bool flag && flag;
        public byte[] getParamByteArray(int paramId) => output.TryGetValue(paramId, out object value) ? value as byte[] ?? new byte[0] : new byte[0];

        public int errorCode() => lastError;
        public string errorDescription() => Errors[lastError];

        public int queryData() => Call(r =>
        {
            switch (input.ContainsKey(65587) ? Number(65587) : -1)
            {
                case 0:
                    output[65559] = r.Serial;
                    output[65603] = ModelName;
                    return 0;
                case 2:
                    output[65604] = "1.0." + Number(65609);
                    return 0;
                case 14:
                    output[65592] = ShiftState(r);
                    return 0;
                case 15:
                    output[65545] = r.ReceiptType;
                    return 0;
                case 41:
                    return 0;
            }
            return 3;
        });

        public int fnQueryData() => Call(r =>
        {
            if (Number(65622) != 5)
                return 3;
            output[65598] = (uint)r.LastDocument;
            return 0;
        });

        /// <summary>
        /// Sets 65715 to true for every register without asking it, while the Atol driver reads the
        /// model flags from the device.
        /// </summary>
        public int readModelFlags() => Call(r => { output[65715] = true; return 0; });

        /// <summary>Each of 1171 and 1225 that is set becomes tag, length (both 2 bytes, low first) and UTF-8 value.</summary>
        public int utilFormTlv() => Call(r =>
        {
            List<byte> tlv = new List<byte>();
            foreach (int tag in new[] { 1171, 1225 })
            {
                if (!(input.TryGetValue(tag, out object value) && value is string text && text != ""))
                    continue;
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                tlv.AddRange(BitConverter.GetBytes((ushort)tag));
                tlv.AddRange(BitConverter.GetBytes((ushort)bytes.Length));
                tlv.AddRange(bytes);
            }
            output[65624] = tlv.ToArray();
            return 0;
        });

        public int operatorLogin() => Call(r =>
        {
            r.Cashier = Text(1021) + (string.IsNullOrEmpty(Text(1203)) ? "" : ", ИНН " + Text(1203));
            return 0;
        });

        public int openShift() => Call(r => r.ShiftOpened != null ? 10 : OpenShift(r));

        public int openReceipt() => Call(r =>
        {
            if (r.ReceiptType != 0)
                return 4;
            if (!ReceiptTypes.ContainsKey((uint)Number(65545)))
                return 6;
            if (ShiftState(r) == 2u)
                return 7;
            if (r.ShiftOpened == null)
                OpenShift(r);
            r.ReceiptType = (uint)Number(65545);
            r.Contact = Text(1008);
            r.Electronic = input.TryGetValue(65572, out object flag) && (bool)flag;
            r.Lines.Clear();
            r.Payments.Clear();
            r.Total = 0;
            return 0;
        });

        public int registration() => Call(r =>
        {
            if (r.ReceiptType == 0)
                return 5;
            double price = Amount(65632), quantity = Amount(65633), sum = Math.Round(price * quantity, 2);
            r.Total += sum;
            r.Lines.Add(Text(65631) + ": " + Money(price) + " x " + quantity.ToString(CultureInfo.InvariantCulture) + " = " + Money(sum)
                + ", " + TaxNames[Number(65569)] + ", секция " + Number(65568) + ", предмет " + Number(1212) + ", способ " + Number(1214));
            if (input.ContainsKey(1222))
                r.Lines.Add("  агент " + Number(1222) + ", ИНН поставщика " + Text(1226) + ReadTlv(input[1224] as byte[] ?? new byte[0]));
            return 0;
        });

        public int payment() => Call(r =>
        {
            if (r.ReceiptType == 0)
                return 5;
            r.Payments.Add(new KeyValuePair<uint, double>((uint)Number(65564), Amount(65565)));
            return 0;
        });

        public int closeReceipt() => Call(r =>
        {
            if (r.ReceiptType == 0)
                return 5;
            double paid = r.Payments.Sum(p => p.Value);
            if (Math.Round(paid, 2) < Math.Round(r.Total, 2))
                return 9;
            Document(r, "КАССОВЫЙ ЧЕК, " + ReceiptTypes[r.ReceiptType]);
            r.Lines.ForEach(line => Print(r, line));
            Print(r, "ИТОГ " + Money(r.Total));
            r.Payments.ForEach(p => Print(r, PaymentNames[p.Key] + " " + Money(p.Value)));
            Print(r, "СДАЧА " + Money(paid - r.Total));
            if (!string.IsNullOrEmpty(r.Contact))
                Print(r, (r.Electronic ? "ЭЛЕКТРОННЫЙ ЧЕК: " : "ПОКУПАТЕЛЬ: ") + r.Contact);
            r.ReceiptType = 0;
            return 0;
        });

        public int cancelReceipt() => Call(r =>
        {
            if (r.ReceiptType == 0)
                return 5;
            Print(r, "ЧЕК АННУЛИРОВАН");
            r.ReceiptType = 0;
            return 0;
        });

        public int checkDocumentClosed() => Call(r => r.ReceiptType == 0 ? 0 : 4);

        /// <summary>65546: 0 the Z report, which closes the shift, 1 the X report, 5 and 6 the status reports.</summary>
        public int report() => Call(r =>
        {
            switch (Number(65546))
            {
                case 0:
                    if (r.ShiftOpened == null)
                        return 8;
                    Document(r, "Z-ОТЧЕТ, ЗАКРЫТИЕ СМЕНЫ №" + r.ShiftNumber);
                    r.ShiftOpened = null;
                    return 0;
                case 1:
                    Print(r, "X-ОТЧЕТ, СМЕНА №" + r.ShiftNumber + (r.ShiftOpened == null ? " закрыта" : " открыта") + ", КАССИР " + r.Cashier);
                    return 0;
                case 5:
                    Print(r, "ОТЧЕТ О СОСТОЯНИИ РАСЧЕТОВ: последний ФД №" + r.LastDocument + ", смена №" + r.ShiftNumber);
                    return 0;
                case 6:
                    Print(r, "ИНФОРМАЦИЯ О ККТ: " + ModelName + ", №" + r.Serial + ", драйвер " + version());
                    return 0;
            }
            return 3;
        });

        /// <summary>0 closed, 1 open, 2 expired: open for over 24 hours.</summary>
        static uint ShiftState(Register r) =>
            r.ShiftOpened == null ? 0u : DateTime.Now - r.ShiftOpened.Value > TimeSpan.FromHours(24) ? 2u : 1u;

        int OpenShift(Register r)
        {
            r.ShiftNumber++;
            r.ShiftOpened = DateTime.Now;
            Document(r, "ОТКРЫТИЕ СМЕНЫ №" + r.ShiftNumber);
            return 0;
        }

        /// <summary>Runs a call on the opened register; the parameters set for it are dropped afterwards.</summary>
        int Call(Func<Register, int> action)
        {
            if (register == null)
                return Done(1);
            lock (register)
                return Done(action(register));
        }

        int Done(int code)
        {
            input.Clear();
            lastError = code;
            return code == 0 ? 0 : -1;
        }

        int Number(int paramId) => input.TryGetValue(paramId, out object value) ? Convert.ToInt32(value) : 0;
        double Amount(int paramId) => input.TryGetValue(paramId, out object value) ? Convert.ToDouble(value) : 0;
        string Text(int paramId) => input.TryGetValue(paramId, out object value) ? value as string : null;

        static string Money(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        static string ReadTlv(byte[] tlv)
        {
            string text = "";
            for (int i = 0; i + 4 <= tlv.Length; i += 4 + BitConverter.ToUInt16(tlv, i + 2))
                text += ", " + BitConverter.ToUInt16(tlv, i) + ": " + Encoding.UTF8.GetString(tlv, i + 4, BitConverter.ToUInt16(tlv, i + 2));
            return text;
        }

        static void Document(Register r, string title)
        {
            r.LastDocument++;
            Print(r, title + ", ФД №" + r.LastDocument + ", КАССИР " + r.Cashier);
        }

        static void Print(Register r, string line) => Console.WriteLine("[" + r.Serial + "] " + line);
    }
}
