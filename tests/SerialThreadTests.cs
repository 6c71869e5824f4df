/*
 * Exercises SerialThread.Execute end to end against TcuDevice.Serve over a socat pty pair. Each
 * test instance has its own pair of link names, a device folder holding a.xml, b.xml and c.xml,
 * and a save folder, and Dispose removes all of them. Run calls Execute synchronously on the test
 * thread and collects every reported text into log. The tests then check that text, the reported
 * files count or the saved files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace TcuRead.Tests
{
    // Each test links a port COM... in the working folder to the TCU stand-in through a socat pair of ptys,
    // and runs SerialThread.Execute as Form1 does.
    public class SerialThreadTests : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment gives each instance a distinct pair number even when instances are
        /// built concurrently.
        /// </summary>
        private static int pairs;
        private readonly string portName;
        private readonly string deviceLine;
        private readonly string deviceFolder = NewFolder();
        private readonly string saveFolder = NewFolder();
        private readonly Process socat;
        private readonly StringBuilder log = new StringBuilder();
        /// <summary>
        /// -1 means no files-count report (type 4) has arrived.
        /// </summary>
        private int filesCount = -1;
        private bool stopAtFirstFile;

        public SerialThreadTests()
        {
            int pair = Interlocked.Increment(ref pairs);
            // The links are relative paths in the working folder, e.g. COM4242-1 and TCU4242-1 for
            // process 4242 and the first instance.
            portName = "COM" + Process.GetCurrentProcess().Id + "-" + pair;
            deviceLine = "TCU" + Process.GetCurrentProcess().Id + "-" + pair;
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + portName + " pty,raw,echo=0,link=" + deviceLine) { UseShellExecute = false });
            // Waits at most 50 × 100 ms = 5 s for socat to create both links, then goes on either
            // way.
            for (int i = 0; i < 50 && !(File.Exists(portName) && File.Exists(deviceLine)); i++)
            {
                Thread.Sleep(100);
            }
            // Sorted by ordinal name, these are the device's files 0, 1 and 2; a.xml opens ROWS
            // without closing it.
            File.WriteAllText(Path.Combine(deviceFolder, "a.xml"), "<ROWS><ROW/>");
            File.WriteAllText(Path.Combine(deviceFolder, "b.xml"), "<ROW/>");
            File.WriteAllText(Path.Combine(deviceFolder, "c.xml"), "<ROW/><ROW/>");
        }

        public void Dispose()
        {
            // Killing socat closes the ptys, so any Serve thread still reading ends on end of
            // stream or IOException.
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(deviceFolder, true);
            Directory.Delete(saveFolder, true);
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        private string Run(uint actionCode, uint p0, uint p1, bool withDevice = true, string port = null)
        {
            if (withDevice)
            {
                // A new device loop is started for each Run, on a background thread so it cannot
                // hold the test process open.
                new Thread(() => TcuDevice.Serve(deviceLine, deviceFolder)) { IsBackground = true }.Start();
            }
            SerialThread serialThread = new SerialThread();
            // Execute runs on the test thread, so Run returns only after the action has reported
            // its end.
            serialThread.Execute(new SerialPort(), port ?? portName, "Action", actionCode, p0, p1, saveFolder + Path.DirectorySeparatorChar,
                (type, value, max, text) =>
                {
                    log.Append(text);
                    if (type == 4) filesCount = value;
                    // Progress 1 of 3 is reported after the first of three files, so Stop is
                    // requested there.
                    if (type == 2 && value == 1 && max == 3 && stopAtFirstFile) serialThread.Stop();
                    return true;
                });
            return log.ToString();
        }

        private string[] Saved()
        {
            return Directory.GetFiles(saveFolder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void Status_LogsTheDeviceInfoLines()
        {
            string text = Run(SerialThread.AC_GET_STATUS, 0, 0);

            // The device's text follows an "AEE Info:" heading, with CRLF line ends.
            Assert.Contains("AEE Info:\r\nTCU stand-in\r\n", text);
            Assert.Contains("Files: 3\r\n", text);
            Assert.EndsWith("\r\nOK\r\n", text);
        }

        [Fact]
        public void FilesCount_ReportsTheDeviceCount()
        {
            string text = Run(SerialThread.AC_GET_FILES_COUNT, 0, 0);

            Assert.Equal(3, filesCount);
            Assert.EndsWith("\r\nOK\r\n", text);
        }

        [Fact]
        public void GetFiles_SavesTheRangeClampedAndClosesOnlyTheLastFile()
        {
            // The range 1..99 is cut to the device's 3 files, giving b and c; only c.xml, the last
            // one, gets "</ROWS>" appended.
            string text = Run(SerialThread.AC_GET_FILES, 1, 99);

            Assert.Equal(new[] { "b.xml", "c.xml" }, Saved());
            Assert.Equal("<ROW/>", File.ReadAllText(Path.Combine(saveFolder, "b.xml")));
            Assert.Equal("<ROW/><ROW/></ROWS>", File.ReadAllText(Path.Combine(saveFolder, "c.xml")));
            Assert.EndsWith("\r\nOK\r\n", text);
        }

        [Fact]
        public void Stop_EndsTheDownloadAfterTheCurrentFile()
        {
            stopAtFirstFile = true;
            // Range 0..2 asks for three files, but the Stop after the first leaves only a.xml.
            string text = Run(SerialThread.AC_GET_FILES, 0, 2);

            Assert.Equal(new[] { "a.xml" }, Saved());
            Assert.EndsWith("\r\nTerminated on user demand...OK\r\n", text);
        }

        [Fact]
        public void Status_WithABlockChangedOnTheLine_IsAnError()
        {
            // A device whose status block has one byte changed after its CRC32 was taken
            new Thread(() =>
            {
                using (FileStream input = new FileStream(deviceLine, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream output = new FileStream(deviceLine, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    // The request is skipped up to its closing '>' without being parsed.
                    while (input.ReadByte() != '>') { }
                    byte[] block = Encoding.ASCII.GetBytes("TCU");
                    // The CRC32 is taken before the first byte is changed, so "TCU" arrives as
                    // "XCU" under the old checksum.
                    byte[] sum = BitConverter.GetBytes(CRC32.Calculate(block, 0, block.Length));
                    block[0] = (byte)'X';
                    byte[] answer = Encoding.ASCII.GetBytes("<GST;0;0>").Concat(BitConverter.GetBytes(block.Length)).Concat(block).Concat(sum).ToArray();
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                    // Keeps the line open long enough for the answer to be read before the streams
                    // close.
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
            // The device loop is not started because this thread answers in its place.
            string text = Run(SerialThread.AC_GET_STATUS, 0, 0, false);

            Assert.DoesNotContain("XCU", text);
            Assert.EndsWith("ERROR!!!\r\n\r\n", text);
        }

        [Fact]
        public void PortNameNotStartingWithCom_CannotBeOpen()
        {
            // Prefixing TTY yields a name that does not start with COM, and opening the port is
            // expected to fail.
            string text = Run(SerialThread.AC_GET_STATUS, 0, 0, true, "TTY" + portName);

            Assert.Contains("Serial port cannot be open!!!", text);
        }

        [Fact]
        public void NoDeviceAnswering_TimesOut()
        {
            // Nothing listens on the other end, so the request gets no answer.
            string text = Run(SerialThread.AC_GET_STATUS, 0, 0, false);

            Assert.EndsWith("TIME OUT!!!\r\n\r\n", text);
        }
    }
}
