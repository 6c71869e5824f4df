/*
 * Builds the main window, sets its captions from languageMsgs shifted by languageOffset, lists the
 * serial ports and defaults the folder to the current directory. Each action button disables the
 * three action buttons and runs SerialThread.Execute on a background thread, passing values read
 * from the controls beforehand. The worker reports back through UpdateMainStatus, which queues
 * each update onto the window's thread. Only a report of type 0 or -1 re-enables the buttons, and
 * Stop forwards to the most recently started SerialThread.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace TcuRead
{
    public partial class Form1 : Form
    {
        //--
        // Messages, one block a language
        //--
        public static string[] languageMsgs = new string[]
        {
            // English
            "TCU Read",                 // 0
            "Port",                     // 1
            "Folder",                   // 2
            "From",                     // 3
            "To",                       // 4
            "Status",                   // 5
            "Files count",              // 6
            "Get files",                // 7
            "Saving file",              // 8
            "Stop",                     // 9
            "File content",             // 10
            "Reading status...",        // 11
            "Reading files count...",   // 12
            "Reading files...",         // 13
        };
        /// <summary>
        /// Added to every message index, so a block of 14 more messages placed after the English
        /// one would be selected with a value of 14.
        /// </summary>
        public static int languageOffset = 0;

        /// <summary>
        /// Replaced by each StartAction and never cleared, so Stop always reaches the latest action
        /// even after it has finished; it is null before the first action.
        /// </summary>
        private SerialThread serialThread;

        public Form1()
        {
            InitializeComponent();

            this.Text = languageMsgs[0 + languageOffset];
            labelPort.Text = languageMsgs[1 + languageOffset];
            labelFolder.Text = languageMsgs[2 + languageOffset];
            labelFrom.Text = languageMsgs[3 + languageOffset];
            labelTo.Text = languageMsgs[4 + languageOffset];
            buttonStatus.Text = languageMsgs[5 + languageOffset];
            buttonFilesCount.Text = languageMsgs[6 + languageOffset];
            buttonGetFiles.Text = languageMsgs[7 + languageOffset];
            buttonStop.Text = languageMsgs[9 + languageOffset];

            // The port list is a snapshot taken when the window opens.
            comboPort.Items.AddRange(SerialPort.GetPortNames());
            textFolder.Text = Directory.GetCurrentDirectory();
        }

        private void buttonStatus_Click(object sender, EventArgs e)
        {
            StartAction(languageMsgs[11 + languageOffset], SerialThread.AC_GET_STATUS);
        }
        private void buttonFilesCount_Click(object sender, EventArgs e)
        {
            StartAction(languageMsgs[12 + languageOffset], SerialThread.AC_GET_FILES_COUNT);
        }
        private void buttonGetFiles_Click(object sender, EventArgs e)
        {
            StartAction(languageMsgs[13 + languageOffset], SerialThread.AC_GET_FILES);
        }
        private void buttonStop_Click(object sender, EventArgs e)
        {
            if (serialThread != null)
            {
                serialThread.Stop();
            }
        }

        private void StartAction(string actionCaption, uint actionCode)
        {
            // A second action cannot start while one runs; the Stop button stays enabled so it can
            // reach the running action.
            EnableActions(false);

            // Read the window on this thread, run the action on another
            SerialThread action = new SerialThread();
            // Controls are read here on the window's thread, and the worker only sees these
            // copies.
            string portName = comboPort.Text;
            uint p0 = (uint)numericFrom.Value;
            uint p1 = (uint)numericTo.Value;
            // A separator is appended so the worker gets a folder prefix, e.g. C:\logs becomes
            // C:\logs\.
            string path = textFolder.Text + Path.DirectorySeparatorChar;
            // Assigned before the thread starts so a Stop pressed at once reaches this action.
            serialThread = action;

            Thread thread = new Thread(() => action.Execute(serialPort, portName, actionCaption, actionCode, p0, p1, path, UpdateMainStatus));
            // A background thread does not keep the process alive once the window closes.
            thread.IsBackground = true;
            thread.Start();
        }
        private void EnableActions(bool enable)
        {
            buttonStatus.Enabled = enable;
            buttonFilesCount.Enabled = enable;
            buttonGetFiles.Enabled = enable;
        }

        //--
        // Called by SerialThread: 1 log text, 2 progress, 4 files count, 0 done, -1 failed
        //--
        private bool UpdateMainStatus(int type, int value, int max, string text)
        {
            // BeginInvoke returns at once, so the worker never waits for the window; updates still
            // run in the order they were posted.
            BeginInvoke((MethodInvoker)delegate
            {
                switch (type)
                {
                    case 1:
                        textLog.AppendText(text);
                        break;
                    case 2:
                        // Maximum is set before Value: setting Value 3 while Maximum is still 2
                        // would throw.
                        progressBar.Maximum = max;
                        progressBar.Value = value;
                        break;
                    case 4:
                        labelFilesCount.Text = languageMsgs[6 + languageOffset] + ": " + value;
                        break;
                    case 0:
                    case -1:
                        // A finishing report may carry no text, and only then is nothing appended.
                        if (text != null)
                        {
                            textLog.AppendText(text);
                        }
                        EnableActions(true);
                        break;
                }
            });
            return true;
        }
    }
}
