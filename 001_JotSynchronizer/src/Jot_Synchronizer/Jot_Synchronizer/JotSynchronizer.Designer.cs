namespace JotSynchronizer
{
    partial class JotSynchronizer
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.BackColor = System.Drawing.Color.Black;
            this.label1 = new System.Windows.Forms.Label();
            this.btnSyncNow = new System.Windows.Forms.Button();
            this.btnScriptBackup = new System.Windows.Forms.Button();
            this.btnDBfullBackup = new System.Windows.Forms.Button();
            this.timerImport = new System.Windows.Forms.Timer(this.components);
            this.timerExport = new System.Windows.Forms.Timer(this.components);
            this.lblApplicationName = new System.Windows.Forms.Label();
            this.lblApplicationVersion = new System.Windows.Forms.Label();
            this.lblApplicationVersionNum = new System.Windows.Forms.Label();
            this.lblSyncCoun = new System.Windows.Forms.Label();
            this.lblSyncArchiveCoun = new System.Windows.Forms.Label();
            this.lblDBOPTIMIZEDON = new System.Windows.Forms.Label();
            this.lblDBFILESHRINK = new System.Windows.Forms.Label();
            this.lblDBSHRINK = new System.Windows.Forms.Label();
            this.lblDataSyncCount = new System.Windows.Forms.Label();
            this.lblDataSyncArchiveCount = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.lblExportTimer = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblImportTimer = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtImport = new System.Windows.Forms.TextBox();
            this.tabPagePendingPackets = new System.Windows.Forms.TabPage();
            this.gvPendingPackets = new System.Windows.Forms.DataGridView();
            this.PACKET_NAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.VESSELNAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CLIENT_NAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SEND_DATE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPagePendingPackets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvPendingPackets)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(66, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 29);
            this.label1.TabIndex = 3;
            this.label1.Text = "Jot ERP";
            this.label1.ForeColor = System.Drawing.Color.Yellow;
            // 
            // btnSyncNow
            // 
            this.btnSyncNow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSyncNow.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnSyncNow.ForeColor = System.Drawing.Color.DarkBlue;
            this.btnSyncNow.Location = new System.Drawing.Point(510, 208);
            this.btnSyncNow.Name = "btnSyncNow";
            this.btnSyncNow.Size = new System.Drawing.Size(124, 31);
            this.btnSyncNow.TabIndex = 8;
            this.btnSyncNow.Text = "Run Sync Now";
            this.btnSyncNow.BackColor = System.Drawing.Color.SkyBlue;
            this.btnSyncNow.ForeColor = System.Drawing.Color.Black;
            this.btnSyncNow.Click += new System.EventHandler(this.btnSyncNow_Click);
            // 
            // btnScriptBackup
            // 
            this.btnScriptBackup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnScriptBackup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnScriptBackup.ForeColor = System.Drawing.Color.DarkBlue;
            this.btnScriptBackup.Location = new System.Drawing.Point(510, 248);
            this.btnScriptBackup.Name = "btnScriptBackup";
            this.btnScriptBackup.Size = new System.Drawing.Size(124, 31);
            this.btnScriptBackup.TabIndex = 9;
            this.btnScriptBackup.Text = "DB Script Backup";
            this.btnScriptBackup.BackColor = System.Drawing.Color.SkyBlue;
            this.btnScriptBackup.ForeColor = System.Drawing.Color.Black;
            this.btnScriptBackup.Click += new System.EventHandler(this.btnScriptBackup_Click);
            // 
            // btnDBfullBackup
            // 
            this.btnDBfullBackup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDBfullBackup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnDBfullBackup.ForeColor = System.Drawing.Color.DarkBlue;
            this.btnDBfullBackup.Location = new System.Drawing.Point(510, 288);
            this.btnDBfullBackup.Name = "btnDBfullBackup";
            this.btnDBfullBackup.Size = new System.Drawing.Size(124, 31);
            this.btnDBfullBackup.TabIndex = 10;
            this.btnDBfullBackup.Text = "DB Full Backup";
            this.btnDBfullBackup.BackColor = System.Drawing.Color.SkyBlue;
            this.btnDBfullBackup.ForeColor = System.Drawing.Color.Black;
            this.btnDBfullBackup.Click += new System.EventHandler(this.btnDBfullBackup_Click);
            // 
            // timerImport
            // 
            this.timerImport.Enabled = true;
            this.timerImport.Interval = 1000;
            // 
            // timerExport
            // 
            this.timerExport.Enabled = true;
            this.timerExport.Interval = 1000;
            // 
            // lblApplicationName
            // 
            this.lblApplicationName.AutoSize = true;
            this.lblApplicationName.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblApplicationName.Location = new System.Drawing.Point(260, 15);
            this.lblApplicationName.Name = "lblApplicationName";
            this.lblApplicationName.Size = new System.Drawing.Size(161, 25);
            this.lblApplicationName.TabIndex = 16;
            this.lblApplicationName.Text = "Jot Synchronizer -";
            this.lblApplicationName.ForeColor = System.Drawing.Color.White;
            // 
            // lblApplicationVersion
            // 
            this.lblApplicationVersion.AutoSize = true;
            this.lblApplicationVersion.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblApplicationVersion.ForeColor = System.Drawing.Color.White;
            this.lblApplicationVersion.Location = new System.Drawing.Point(260, 40);
            this.lblApplicationVersion.Name = "lblApplicationVersion";
            this.lblApplicationVersion.Size = new System.Drawing.Size(161, 25);
            this.lblApplicationVersion.TabIndex = 16;
            this.lblApplicationVersion.Text = "";
            // 
            // lblApplicationVersionNum
            // 
            this.lblApplicationVersionNum.AutoSize = true;
            this.lblApplicationVersionNum.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblApplicationVersionNum.ForeColor = System.Drawing.Color.White;
            this.lblApplicationVersionNum.Location = new System.Drawing.Point(440, 20);
            this.lblApplicationVersionNum.Name = "lblApplicationVersionNum";
            this.lblApplicationVersionNum.Size = new System.Drawing.Size(161, 25);
            this.lblApplicationVersionNum.TabIndex = 16;
            this.lblApplicationVersionNum.Text = "";
            // 
            // lblSyncCoun
            // 
            this.lblSyncCoun.AutoSize = true;
            this.lblSyncCoun.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lblSyncCoun.ForeColor = System.Drawing.Color.White;
            this.lblSyncCoun.Location = new System.Drawing.Point(150, 135);
            this.lblSyncCoun.Name = "lblSyncCoun";
            this.lblSyncCoun.Size = new System.Drawing.Size(161, 25);
            this.lblSyncCoun.TabIndex = 16;
            this.lblSyncCoun.Text = "";
            // 
            // lblSyncArchiveCoun
            // 
            this.lblSyncArchiveCoun.AutoSize = true;
            this.lblSyncArchiveCoun.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lblSyncArchiveCoun.ForeColor = System.Drawing.Color.White;
            this.lblSyncArchiveCoun.Location = new System.Drawing.Point(150, 155);
            this.lblSyncArchiveCoun.Name = "lblSyncArchiveCoun";
            this.lblSyncArchiveCoun.Size = new System.Drawing.Size(161, 25);
            this.lblSyncArchiveCoun.TabIndex = 16;
            this.lblSyncArchiveCoun.Text = "";
            // 
            // lblDBOPTIMIZEDON
            // 
            this.lblDBOPTIMIZEDON.AutoSize = true;
            this.lblDBOPTIMIZEDON.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDBOPTIMIZEDON.ForeColor = System.Drawing.Color.IndianRed;
            this.lblDBOPTIMIZEDON.Location = new System.Drawing.Point(371, 95);
            this.lblDBOPTIMIZEDON.Name = "lblDBOPTIMIZEDON";
            this.lblDBOPTIMIZEDON.Size = new System.Drawing.Size(161, 25);
            this.lblDBOPTIMIZEDON.TabIndex = 16;
            this.lblDBOPTIMIZEDON.Text = "DB Optimized On: ";
            this.lblDBOPTIMIZEDON.ForeColor = System.Drawing.Color.White;
            // 
            // lblDBSHRINK
            // 
            this.lblDBSHRINK.AutoSize = true;
            this.lblDBSHRINK.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDBSHRINK.ForeColor = System.Drawing.Color.IndianRed;
            this.lblDBSHRINK.Location = new System.Drawing.Point(393, 115);
            this.lblDBSHRINK.Name = "lblDBSHRINK";
            this.lblDBSHRINK.Size = new System.Drawing.Size(161, 25);
            this.lblDBSHRINK.TabIndex = 16;
            this.lblDBSHRINK.Text = "";
            this.lblDBSHRINK.ForeColor = System.Drawing.Color.White;
            // 
            // lblDBFILESHRINK
            // 
            this.lblDBFILESHRINK.AutoSize = true;
            this.lblDBFILESHRINK.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDBFILESHRINK.ForeColor = System.Drawing.Color.IndianRed;
            this.lblDBFILESHRINK.Location = new System.Drawing.Point(345, 135);
            this.lblDBFILESHRINK.Name = "lblDBFILESHRINK";
            this.lblDBFILESHRINK.Size = new System.Drawing.Size(161, 25);
            this.lblDBFILESHRINK.TabIndex = 16;
            this.lblDBFILESHRINK.Text = "";
            this.lblDBFILESHRINK.ForeColor = System.Drawing.Color.White;
            // 
            // lblDataSyncCount
            // 
            this.lblDataSyncCount.AutoSize = true;
            this.lblDataSyncCount.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDataSyncCount.ForeColor = System.Drawing.Color.IndianRed;
            this.lblDataSyncCount.Location = new System.Drawing.Point(60, 135);
            this.lblDataSyncCount.Name = "lblDataSyncCount";
            this.lblDataSyncCount.Size = new System.Drawing.Size(161, 17);
            this.lblDataSyncCount.TabIndex = 16;
            this.lblDataSyncCount.Text = "";
            this.lblDataSyncCount.ForeColor = System.Drawing.Color.White;
            // 
            // lblDataSyncArchiveCount
            // 
            this.lblDataSyncArchiveCount.AutoSize = true;
            this.lblDataSyncArchiveCount.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDataSyncArchiveCount.ForeColor = System.Drawing.Color.White;
            this.lblDataSyncArchiveCount.Location = new System.Drawing.Point(1, 155);
            this.lblDataSyncArchiveCount.Name = "lblDataSyncArchiveCount";
            this.lblDataSyncArchiveCount.Size = new System.Drawing.Size(161, 17);
            this.lblDataSyncArchiveCount.TabIndex = 16;
            this.lblDataSyncArchiveCount.Text = "";
            this.lblDataSyncArchiveCount.ForeColor = System.Drawing.Color.White;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::JotSynchronizer.Properties.Resources.priraRia_small;
            this.pictureBox2.Location = new System.Drawing.Point(-21, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(82, 69);
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Tag = "JOT ERP";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPagePendingPackets);
            this.tabControl.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.tabControl.Location = new System.Drawing.Point(-5, 185);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(510, 576);
            this.tabControl.TabIndex = 17;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tabPageGeneral.Controls.Add(this.txtImport);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 27);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(628, 545);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "Import / Export";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // lblExportTimer
            // 
            this.lblExportTimer.AutoSize = true;
            this.lblExportTimer.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lblExportTimer.ForeColor = System.Drawing.Color.White;
            this.lblExportTimer.Location = new System.Drawing.Point(150, 115);
            this.lblExportTimer.Name = "lblExportTimer";
            this.lblExportTimer.Size = new System.Drawing.Size(54, 18);
            this.lblExportTimer.TabIndex = 22;
            this.lblExportTimer.Text = "Manual";
            this.lblExportTimer.UseMnemonic = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.White;
            this.label6.Location = new System.Drawing.Point(37, 115);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(121, 17);
            this.label6.TabIndex = 21;
            this.label6.Text = "Next Export In:";
            // 
            // lblImportTimer
            // 
            this.lblImportTimer.AutoSize = true;
            this.lblImportTimer.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lblImportTimer.ForeColor = System.Drawing.Color.White;
            this.lblImportTimer.Location = new System.Drawing.Point(150, 95);
            this.lblImportTimer.Name = "lblImportTimer";
            this.lblImportTimer.Size = new System.Drawing.Size(44, 18);
            this.lblImportTimer.TabIndex = 18;
            this.lblImportTimer.Text = "label7";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(35, 95);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(124, 17);
            this.label4.TabIndex = 17;
            this.label4.Text = "Next Import In:";
            // 
            // txtImport
            // 
            this.txtImport.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.txtImport.Font = new System.Drawing.Font("Tahoma", 9F);
            this.txtImport.Location = new System.Drawing.Point(4, 0);
            this.txtImport.Multiline = true;
            this.txtImport.Name = "txtImport";
            this.txtImport.ReadOnly = true;
            this.txtImport.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtImport.Size = new System.Drawing.Size(500, 400);
            this.txtImport.TabIndex = 15;
            // 
            // tabPagePendingPackets
            // 
            this.tabPagePendingPackets.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tabPagePendingPackets.Controls.Add(this.gvPendingPackets);
            this.tabPagePendingPackets.Location = new System.Drawing.Point(4, 27);
            this.tabPagePendingPackets.Name = "tabPagePendingPackets";
            this.tabPagePendingPackets.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePendingPackets.Size = new System.Drawing.Size(640, 500);
            this.tabPagePendingPackets.TabIndex = 1;
            this.tabPagePendingPackets.Text = "Pending Packets";
            this.tabPagePendingPackets.UseVisualStyleBackColor = true;
            // 
            // gvPendingPackets
            // 
            this.gvPendingPackets.AllowUserToAddRows = false;
            this.gvPendingPackets.AllowUserToDeleteRows = false;
            this.gvPendingPackets.AllowUserToResizeColumns = false;
            this.gvPendingPackets.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightSkyBlue;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvPendingPackets.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gvPendingPackets.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvPendingPackets.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PACKET_NAME,
            this.VESSELNAME,
            this.CLIENT_NAME,
            this.SEND_DATE});
            this.gvPendingPackets.Location = new System.Drawing.Point(4, 0);
            this.gvPendingPackets.Name = "gvPendingPackets";
            this.gvPendingPackets.ReadOnly = true;
            this.gvPendingPackets.Size = new System.Drawing.Size(500, 500);
            this.gvPendingPackets.TabIndex = 0;
            // 
            // PACKET_NAME
            // 
            this.PACKET_NAME.DataPropertyName = "PACKET_NAME";
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PACKET_NAME.DefaultCellStyle = dataGridViewCellStyle2;
            this.PACKET_NAME.HeaderText = "Packet Name";
            this.PACKET_NAME.Name = "PACKET_NAME";
            this.PACKET_NAME.ReadOnly = true;
            this.PACKET_NAME.Width = 180;
            // 
            // VESSELNAME
            // 
            this.VESSELNAME.DataPropertyName = "VESSELNAME";
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VESSELNAME.DefaultCellStyle = dataGridViewCellStyle3;
            this.VESSELNAME.HeaderText = "From";
            this.VESSELNAME.Name = "VESSELNAME";
            this.VESSELNAME.ReadOnly = true;
            this.VESSELNAME.Width = 75;
            // 
            // CLIENT_NAME
            // 
            this.CLIENT_NAME.DataPropertyName = "CLIENT_NAME";
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CLIENT_NAME.DefaultCellStyle = dataGridViewCellStyle4;
            this.CLIENT_NAME.HeaderText = "To";
            this.CLIENT_NAME.Name = "CLIENT_NAME";
            this.CLIENT_NAME.ReadOnly = true;
            this.CLIENT_NAME.Width = 75;
            // 
            // SEND_DATE
            // 
            this.SEND_DATE.DataPropertyName = "SEND_DATE";
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.Format = "dd/MMM/yyyy";
            this.SEND_DATE.DefaultCellStyle = dataGridViewCellStyle5;
            this.SEND_DATE.HeaderText = "Sent Date";
            this.SEND_DATE.Name = "SEND_DATE";
            this.SEND_DATE.ReadOnly = true;
            this.SEND_DATE.Width = 120;
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.LightGreen;
            this.progressBar1.Location = new System.Drawing.Point(262, 187);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(371, 20);
            this.progressBar1.TabIndex = 18;
            this.progressBar1.UseWaitCursor = true;
            this.progressBar1.Visible = false;
            // 
            // JotSynchronizer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(635, 615);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.lblApplicationName);
            this.Controls.Add(this.lblApplicationVersion);
            this.Controls.Add(this.lblApplicationVersionNum);
            this.Controls.Add(this.lblSyncCoun);
            this.Controls.Add(this.lblSyncArchiveCoun);
            this.Controls.Add(this.lblDBOPTIMIZEDON);
            this.Controls.Add(this.lblDBFILESHRINK);
            this.Controls.Add(this.lblDBSHRINK);
            this.Controls.Add(this.lblDataSyncCount);
            this.Controls.Add(this.lblDataSyncArchiveCount);
            this.Controls.Add(this.btnDBfullBackup);
            this.Controls.Add(this.btnScriptBackup);
            this.Controls.Add(this.btnSyncNow);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.lblExportTimer);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblImportTimer);
            this.Controls.Add(this.label4);
            this.Icon = global::JotSynchronizer.Properties.Resources.goodsync;
            this.Name = "Jot Synchronizer";
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "Jot Synchronizer";
            this.Load += new System.EventHandler(this.JotSynchronizer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPagePendingPackets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvPendingPackets)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSyncNow;
        private System.Windows.Forms.Button btnScriptBackup;
        private System.Windows.Forms.Button btnDBfullBackup;
        private System.Windows.Forms.Timer timerImport;
        private System.Windows.Forms.Timer timerExport;
        private System.Windows.Forms.Label lblApplicationName;
        private System.Windows.Forms.Label lblApplicationVersion;
        private System.Windows.Forms.Label lblApplicationVersionNum;
        private System.Windows.Forms.Label lblSyncCoun;
        private System.Windows.Forms.Label lblSyncArchiveCoun;
        private System.Windows.Forms.Label lblDBOPTIMIZEDON;
        private System.Windows.Forms.Label lblDBFILESHRINK;
        private System.Windows.Forms.Label lblDBSHRINK;
        private System.Windows.Forms.Label lblDataSyncCount;
        private System.Windows.Forms.Label lblDataSyncArchiveCount;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.Label lblExportTimer;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblImportTimer;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtImport;
        private System.Windows.Forms.TabPage tabPagePendingPackets;
        private System.Windows.Forms.DataGridView gvPendingPackets;
        private System.Windows.Forms.DataGridViewTextBoxColumn PACKET_NAME;
        private System.Windows.Forms.DataGridViewTextBoxColumn VESSELNAME;
        private System.Windows.Forms.DataGridViewTextBoxColumn CLIENT_NAME;
        private System.Windows.Forms.DataGridViewTextBoxColumn SEND_DATE;
        private System.Windows.Forms.DataGridViewButtonColumn Resend;
        private System.Windows.Forms.ProgressBar progressBar1;
    }
}
