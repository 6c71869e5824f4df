namespace TcuRead
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelPort = new System.Windows.Forms.Label();
            this.comboPort = new System.Windows.Forms.ComboBox();
            this.labelFolder = new System.Windows.Forms.Label();
            this.textFolder = new System.Windows.Forms.TextBox();
            this.labelFrom = new System.Windows.Forms.Label();
            this.numericFrom = new System.Windows.Forms.NumericUpDown();
            this.labelTo = new System.Windows.Forms.Label();
            this.numericTo = new System.Windows.Forms.NumericUpDown();
            this.labelFilesCount = new System.Windows.Forms.Label();
            this.buttonStatus = new System.Windows.Forms.Button();
            this.buttonFilesCount = new System.Windows.Forms.Button();
            this.buttonGetFiles = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.textLog = new System.Windows.Forms.TextBox();
            this.serialPort = new System.IO.Ports.SerialPort(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericFrom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTo)).BeginInit();
            this.SuspendLayout();
            //
            // labelPort
            //
            this.labelPort.Location = new System.Drawing.Point(12, 15);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(60, 20);
            //
            // comboPort
            //
            this.comboPort.Location = new System.Drawing.Point(78, 12);
            this.comboPort.Name = "comboPort";
            this.comboPort.Size = new System.Drawing.Size(110, 21);
            this.comboPort.TabIndex = 0;
            //
            // labelFolder
            //
            this.labelFolder.Location = new System.Drawing.Point(200, 15);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.Size = new System.Drawing.Size(60, 20);
            //
            // textFolder
            //
            this.textFolder.Location = new System.Drawing.Point(266, 12);
            this.textFolder.Name = "textFolder";
            this.textFolder.Size = new System.Drawing.Size(306, 20);
            this.textFolder.TabIndex = 1;
            //
            // labelFrom
            //
            this.labelFrom.Location = new System.Drawing.Point(12, 45);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(60, 20);
            //
            // numericFrom
            //
            this.numericFrom.Location = new System.Drawing.Point(78, 42);
            this.numericFrom.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.numericFrom.Name = "numericFrom";
            this.numericFrom.Size = new System.Drawing.Size(110, 20);
            this.numericFrom.TabIndex = 2;
            //
            // labelTo
            //
            this.labelTo.Location = new System.Drawing.Point(200, 45);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(60, 20);
            //
            // numericTo
            //
            this.numericTo.Location = new System.Drawing.Point(266, 42);
            this.numericTo.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.numericTo.Name = "numericTo";
            this.numericTo.Size = new System.Drawing.Size(110, 20);
            this.numericTo.TabIndex = 3;
            //
            // labelFilesCount
            //
            this.labelFilesCount.Location = new System.Drawing.Point(390, 45);
            this.labelFilesCount.Name = "labelFilesCount";
            this.labelFilesCount.Size = new System.Drawing.Size(182, 20);
            //
            // buttonStatus
            //
            this.buttonStatus.Location = new System.Drawing.Point(12, 74);
            this.buttonStatus.Name = "buttonStatus";
            this.buttonStatus.Size = new System.Drawing.Size(130, 26);
            this.buttonStatus.TabIndex = 4;
            this.buttonStatus.Click += new System.EventHandler(this.buttonStatus_Click);
            //
            // buttonFilesCount
            //
            this.buttonFilesCount.Location = new System.Drawing.Point(154, 74);
            this.buttonFilesCount.Name = "buttonFilesCount";
            this.buttonFilesCount.Size = new System.Drawing.Size(130, 26);
            this.buttonFilesCount.TabIndex = 5;
            this.buttonFilesCount.Click += new System.EventHandler(this.buttonFilesCount_Click);
            //
            // buttonGetFiles
            //
            this.buttonGetFiles.Location = new System.Drawing.Point(296, 74);
            this.buttonGetFiles.Name = "buttonGetFiles";
            this.buttonGetFiles.Size = new System.Drawing.Size(130, 26);
            this.buttonGetFiles.TabIndex = 6;
            this.buttonGetFiles.Click += new System.EventHandler(this.buttonGetFiles_Click);
            //
            // buttonStop
            //
            this.buttonStop.Location = new System.Drawing.Point(442, 74);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(130, 26);
            this.buttonStop.TabIndex = 7;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            //
            // progressBar
            //
            this.progressBar.Location = new System.Drawing.Point(12, 110);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(560, 20);
            //
            // textLog
            //
            this.textLog.Location = new System.Drawing.Point(12, 140);
            this.textLog.Multiline = true;
            this.textLog.Name = "textLog";
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textLog.Size = new System.Drawing.Size(560, 310);
            this.textLog.TabIndex = 8;
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(584, 462);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.comboPort);
            this.Controls.Add(this.labelFolder);
            this.Controls.Add(this.textFolder);
            this.Controls.Add(this.labelFrom);
            this.Controls.Add(this.numericFrom);
            this.Controls.Add(this.labelTo);
            this.Controls.Add(this.numericTo);
            this.Controls.Add(this.labelFilesCount);
            this.Controls.Add(this.buttonStatus);
            this.Controls.Add(this.buttonFilesCount);
            this.Controls.Add(this.buttonGetFiles);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.textLog);
            this.Name = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.numericFrom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.ComboBox comboPort;
        private System.Windows.Forms.Label labelFolder;
        private System.Windows.Forms.TextBox textFolder;
        private System.Windows.Forms.Label labelFrom;
        private System.Windows.Forms.NumericUpDown numericFrom;
        private System.Windows.Forms.Label labelTo;
        private System.Windows.Forms.NumericUpDown numericTo;
        private System.Windows.Forms.Label labelFilesCount;
        private System.Windows.Forms.Button buttonStatus;
        private System.Windows.Forms.Button buttonFilesCount;
        private System.Windows.Forms.Button buttonGetFiles;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox textLog;
        private System.IO.Ports.SerialPort serialPort;
    }
}
