namespace LorreTra
{
    partial class KKMOnlinerMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KKMOnlinerMain));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.KKMModel = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.KKMSerialNumber = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.KKMConnectKey = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.KKMIs54FZ = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.KKMListBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.KKMIsConnectedToKIO = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.KVO_Version = new System.Windows.Forms.Label();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon.BalloonTipText = "Подключено";
            this.notifyIcon.BalloonTipTitle = "Касса в Онлайне";
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Касса в Онлайне";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripSeparator2,
            this.toolStripMenuItem5,
            this.toolStripSeparator3,
            this.toolStripMenuItem4,
            this.toolStripMenuItem3,
            this.toolStripSeparator1,
            this.toolStripTextBox1,
            this.toolStripSeparator4,
            this.toolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(261, 163);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(260, 22);
            this.toolStripMenuItem2.Text = "Подключенные кассы";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.ToolStripMenuItem2_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(257, 6);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(260, 22);
            this.toolStripMenuItem5.Text = "Управление кассами";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(257, 6);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(260, 22);
            this.toolStripMenuItem4.Text = "Обновить список касс";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(260, 22);
            this.toolStripMenuItem3.Text = "Проверить наличие обновлений";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(257, 6);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Q)));
            this.toolStripMenuItem1.Size = new System.Drawing.Size(260, 22);
            this.toolStripMenuItem1.Text = "Выход";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.ToolStripMenuItem1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Модель кассы:";
            // 
            // KKMModel
            // 
            this.KKMModel.BackColor = System.Drawing.SystemColors.Window;
            this.KKMModel.Location = new System.Drawing.Point(15, 65);
            this.KKMModel.Name = "KKMModel";
            this.KKMModel.ReadOnly = true;
            this.KKMModel.Size = new System.Drawing.Size(250, 20);
            this.KKMModel.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Заводской номер кассы:";
            // 
            // KKMSerialNumber
            // 
            this.KKMSerialNumber.BackColor = System.Drawing.SystemColors.Window;
            this.KKMSerialNumber.Location = new System.Drawing.Point(15, 104);
            this.KKMSerialNumber.Name = "KKMSerialNumber";
            this.KKMSerialNumber.ReadOnly = true;
            this.KKMSerialNumber.Size = new System.Drawing.Size(250, 20);
            this.KKMSerialNumber.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 127);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(215, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Ключ подключения к \"Касса в Онлайне\":";
            // 
            // KKMConnectKey
            // 
            this.KKMConnectKey.BackColor = System.Drawing.SystemColors.Window;
            this.KKMConnectKey.Location = new System.Drawing.Point(15, 143);
            this.KKMConnectKey.Name = "KKMConnectKey";
            this.KKMConnectKey.ReadOnly = true;
            this.KKMConnectKey.Size = new System.Drawing.Size(250, 20);
            this.KKMConnectKey.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 166);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(150, 13);
            this.label5.TabIndex = 11;
            this.label5.Text = "Касса поддерживает 54ФЗ:";
            // 
            // KKMIs54FZ
            // 
            this.KKMIs54FZ.AutoSize = true;
            this.KKMIs54FZ.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.KKMIs54FZ.Location = new System.Drawing.Point(159, 166);
            this.KKMIs54FZ.Name = "KKMIs54FZ";
            this.KKMIs54FZ.Size = new System.Drawing.Size(0, 13);
            this.KKMIs54FZ.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 9);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(122, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Подключенные кассы:";
            // 
            // KKMListBox
            // 
            this.KKMListBox.BackColor = System.Drawing.SystemColors.Window;
            this.KKMListBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.KKMListBox.FormattingEnabled = true;
            this.KKMListBox.Location = new System.Drawing.Point(15, 25);
            this.KKMListBox.Name = "KKMListBox";
            this.KKMListBox.Size = new System.Drawing.Size(300, 21);
            this.KKMListBox.TabIndex = 14;
            this.KKMListBox.SelectedIndexChanged += new System.EventHandler(this.KKMListBox_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 179);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(258, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Касса подключена к сервису \"Касса в Онлайне\":";
            // 
            // KKMIsConnectedToKIO
            // 
            this.KKMIsConnectedToKIO.AutoSize = true;
            this.KKMIsConnectedToKIO.Location = new System.Drawing.Point(267, 179);
            this.KKMIsConnectedToKIO.Name = "KKMIsConnectedToKIO";
            this.KKMIsConnectedToKIO.Size = new System.Drawing.Size(0, 13);
            this.KKMIsConnectedToKIO.TabIndex = 16;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 192);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(47, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Версия:";
            // 
            // KVO_Version
            // 
            this.KVO_Version.AutoSize = true;
            this.KVO_Version.Location = new System.Drawing.Point(59, 192);
            this.KVO_Version.Name = "KVO_Version";
            this.KVO_Version.Size = new System.Drawing.Size(0, 13);
            this.KVO_Version.TabIndex = 18;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(257, 6);
            // 
            // toolStripTextBox1
            // 
            this.toolStripTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripTextBox1.Name = "toolStripTextBox1";
            this.toolStripTextBox1.ReadOnly = true;
            this.toolStripTextBox1.Size = new System.Drawing.Size(200, 23);
            this.toolStripTextBox1.Text = "Версия: Загружаем...";
            // 
            // KKMOnlinerMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 209);
            this.Controls.Add(this.KVO_Version);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.KKMIsConnectedToKIO);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.KKMListBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.KKMIs54FZ);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.KKMConnectKey);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.KKMSerialNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.KKMModel);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "KKMOnlinerMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Касса в Онлайне";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.KKMOnlinerMain_FormClosing);
            this.Load += new System.EventHandler(this.KKMOnlinerMain_Load);
            this.Shown += new System.EventHandler(this.KKMOnlinerMain_Shown);
            this.Resize += new System.EventHandler(this.KKMOnlinerMain_Resize);
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox KKMModel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox KKMSerialNumber;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox KKMConnectKey;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label KKMIs54FZ;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox KKMListBox;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label KKMIsConnectedToKIO;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label KVO_Version;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    }
}
