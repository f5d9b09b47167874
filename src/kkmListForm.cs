/*
 * Lets the user view, add and remove stored cash-register entries. The entries are kept in
 * application settings as a base64 string holding a binary-serialized List<KKMSettings>. Load
 * reads that list into KKMSettingsList, and Shown then fills the ListView from it. Each add or
 * delete edits the list, saves it, redraws the view and calls the parent's connectToKKM(true).
 * Deserialization goes through a binder that throws on types outside a fixed set.
 */
using Atol.Drivers10.Fptr;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace LorreTra
{
    public class KKMListForm : Form
    {
        /// <summary>
        /// Shared by every handler; ListView row i always shows entry i, which deletion relies on.
        /// </summary>
        List<KKMSettings> KKMSettingsList;
        KKMOnlinerMain parent;

        private IContainer components;
        private ListView KKMListView;
        private ColumnHeader TitleHeader;
        private ColumnHeader ModelHeader;
        private ColumnHeader SerialHeader;
        private Button AddKKMButton;
        private Button DeleteKKMItem;

        public KKMListForm(KKMOnlinerMain parent)
        {
            InitializeComponent();
            this.parent = parent;
        }

        private void KKMListForm_Load(object sender, EventArgs e)
        {
            KKMSettingsList = LoadKKMSettings();
        }

        private void SaveKKMSettings()
        {
            if (KKMSettingsList == null) { return; }

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(stream, KKMSettingsList);
                // Rewinds after serializing so Read copies the whole stream from the start into
                // data.
                stream.Position = 0;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);

                Properties.Settings.Default.KKMSettings = Convert.ToBase64String(data);
                Properties.Settings.Default.Save();
            }
        }

        private List<KKMSettings> LoadKKMSettings()
        {
            // An empty setting means nothing was saved yet, so an empty list is returned without
            // decoding.
            if (Properties.Settings.Default.KKMSettings == "")
            {
                return new List<KKMSettings>();
            }

            using (MemoryStream ramStream = new MemoryStream(Convert.FromBase64String(Properties.Settings.Default.KKMSettings)))
            {
                BinaryFormatter deserializer = new BinaryFormatter();
                // The binder is set before Deserialize so every type named in the data is checked
                // first.
                deserializer.Binder = new KKMSettingsBinder();

                return (List<KKMSettings>)deserializer.Deserialize(ramStream);
            }
        }

        private void KKMListForm_Shown(object sender, EventArgs e)
        {
            updateKKMList();
        }

        private void updateKKMList()
        {
            // Rebuilt from scratch in list order to keep row indexes aligned with KKMSettingsList.
            KKMListView.Items.Clear();
            foreach (KKMSettings kkmSettings in KKMSettingsList)
            {
                KKMListView.Items.Add(new ListViewItem(new string[]
                {
                    kkmSettings.Name, kkmSettings.Model, kkmSettings.SerialNumber
                }));
            }
        }

        private void AddKKMButton_Click(object sender, EventArgs e)
        {
            IFptr fptr = new Fptr();

            // Shows the driver's settings dialog; open then uses what the user chose, and 0 means
            // success.
            fptr.showProperties(0, IntPtr.Zero);

            if (fptr.open() == 0)
            {
                fptr.setParam(65587, 0u);
                fptr.queryData();
                
                String serialNumber = fptr.getParamString(65559);
                String name = fptr.getParamString(65603);

                // Each queryData pass sets 65587 to 2 and varies 65609 to choose which string is
                // read back from 65604.
                fptr.setParam(65587, 2u);
                fptr.setParam(65609, 1u);
                fptr.queryData();
                
                String model = fptr.getParamString(65604);

                fptr.setParam(65587, 2u);
                fptr.setParam(65609, 0u);
                fptr.queryData();

                String fullVersion = fptr.getParamString(65604);
                // Keeps the text after the last dot, e.g. "1.2.3.4567" gives "4567"; with no dot
                // LastIndexOf is -1, so the whole string stays.
                fullVersion = fullVersion.Substring(fullVersion.LastIndexOf(".") + 1);

                fptr.setParam(65587, 2u);
                fptr.setParam(65609, 4u);
                fptr.queryData();

                String releaseVersion = fptr.getParamString(65604);
                releaseVersion = releaseVersion.Substring(releaseVersion.LastIndexOf(".") + 1);

                // Closed before the duplicate check, so the early return below leaves no open
                // connection.
                fptr.close();

                bool alreadyConnected = false;

                // A serial number already stored counts as the same device, so adding it again is
                // refused.
                foreach (KKMSettings KKMSettingStored in KKMSettingsList)
                {
                    if (KKMSettingStored.SerialNumber == serialNumber)
                    {
                        alreadyConnected = true;
                    }
                }

                if (alreadyConnected)
                {
                    MessageBox.Show("Эта касса уже подключена!");
                    return;
                }

                String nameInput = Microsoft.VisualBasic.Interaction.InputBox("Введите название кассы", "Название кассы:", "Новая касса");
                // InputBox returns an empty string on Cancel or blank input, so both fall back to
                // the default name.
                if (nameInput == "") { nameInput = "Новая касса"; }

                // The model column text joins three queried strings, e.g. model X, 4567 and 12
                // give "X (4567/12)"; getSettings supplies the driver settings kept with the
                // entry.
                KKMSettingsList.Add(new KKMSettings(nameInput, name, serialNumber, model + " (" + fullVersion + "/" + releaseVersion + ")", fptr.getSettings()));

                SaveKKMSettings();
                updateKKMList();

                parent.connectToKKM(true);
            }
            else
            {
                MessageBox.Show("Ошибка добавления кассы: " + fptr.errorCode() + ". " + fptr.errorDescription());
            }
        }

        private void DeleteKKMItem_Click(object sender, EventArgs e)
        {
            if (KKMListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Выберите кассу!");
                return;
            }

            if (MessageBox.Show("Вы действительно хотите удалить эту кассу?", "Удаление кассы", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                // MultiSelect is off, so the first selected row is the only one, and its index
                // equals the list position.
                int itemIndex = KKMListView.SelectedItems[0].Index;

                KKMSettingsList.RemoveAt(itemIndex);
                SaveKKMSettings();
                updateKKMList();

                parent.connectToKKM(true);
            }
        }

        private sealed class KKMSettingsBinder : SerializationBinder
        {
            /// <summary>
            /// Type.GetType returns null for a name it cannot resolve, which IsAllowed rejects, so
            /// unknown names throw instead of binding.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (!IsAllowed(type))
                {
                    throw new SerializationException("Недопустимый тип в настройках: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type == null) { return false; }
                // Arrays are judged by element type, e.g. KKMSettings[] passes because KKMSettings
                // is in this assembly.
                if (type.IsArray) { return IsAllowed(type.GetElementType()); }
                if (type.Assembly == typeof(KKMSettings).Assembly) { return true; }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }
                // Generic collections pass only if every type argument does, e.g.
                // List<KKMSettings> passes while List<object> fails.
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                {
                    return type.GetGenericArguments().All(IsAllowed);
                }
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed dialog layout and wires Load, Shown and the two button handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.KKMListView = new System.Windows.Forms.ListView();
            this.AddKKMButton = new System.Windows.Forms.Button();
            this.DeleteKKMItem = new System.Windows.Forms.Button();
            this.TitleHeader = new System.Windows.Forms.ColumnHeader();
            this.ModelHeader = new System.Windows.Forms.ColumnHeader();
            this.SerialHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // KKMListView
            // 
            this.KKMListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.KKMListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TitleHeader,
            this.ModelHeader,
            this.SerialHeader});
            this.KKMListView.FullRowSelect = true;
            this.KKMListView.GridLines = true;
            this.KKMListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.KKMListView.HideSelection = false;
            this.KKMListView.HoverSelection = true;
            this.KKMListView.Location = new System.Drawing.Point(13, 13);
            this.KKMListView.MultiSelect = false;
            this.KKMListView.Name = "KKMListView";
            this.KKMListView.ShowGroups = false;
            this.KKMListView.Size = new System.Drawing.Size(609, 187);
            this.KKMListView.TabIndex = 0;
            this.KKMListView.UseCompatibleStateImageBehavior = false;
            this.KKMListView.View = System.Windows.Forms.View.Details;
            // 
            // AddKKMButton
            // 
            this.AddKKMButton.Location = new System.Drawing.Point(466, 206);
            this.AddKKMButton.Name = "AddKKMButton";
            this.AddKKMButton.Size = new System.Drawing.Size(75, 23);
            this.AddKKMButton.TabIndex = 1;
            this.AddKKMButton.Text = "Добавить";
            this.AddKKMButton.UseVisualStyleBackColor = true;
            this.AddKKMButton.Click += new System.EventHandler(this.AddKKMButton_Click);
            // 
            // DeleteKKMItem
            // 
            this.DeleteKKMItem.Location = new System.Drawing.Point(547, 206);
            this.DeleteKKMItem.Name = "DeleteKKMItem";
            this.DeleteKKMItem.Size = new System.Drawing.Size(75, 23);
            this.DeleteKKMItem.TabIndex = 2;
            this.DeleteKKMItem.Text = "Удалить";
            this.DeleteKKMItem.UseVisualStyleBackColor = true;
            this.DeleteKKMItem.Click += new System.EventHandler(this.DeleteKKMItem_Click);
            // 
            // TitleHeader
            // 
            this.TitleHeader.Text = "Название";
            this.TitleHeader.Width = 200;
            // 
            // ModelHeader
            // 
            this.ModelHeader.Text = "Модель";
            this.ModelHeader.Width = 200;
            // 
            // SerialHeader
            // 
            this.SerialHeader.Text = "Серийный номер";
            this.SerialHeader.Width = 200;
            // 
            // KKMListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 236);
            this.Controls.Add(this.DeleteKKMItem);
            this.Controls.Add(this.AddKKMButton);
            this.Controls.Add(this.KKMListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KKMListForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Управление кассами";
            this.Load += new System.EventHandler(this.KKMListForm_Load);
            this.Shown += new System.EventHandler(this.KKMListForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
