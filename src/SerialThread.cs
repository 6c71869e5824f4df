/*
 * Runs one command session with a device over a serial port on the thread that calls Execute.
 * Execute stores the status callback, the output folder and the file index range, opens the port,
 * runs one of three actions, closes the port and reports the result through the callback. Every
 * action goes through ExchangeMessages, which writes a text frame such as "<GFN;0;0>", reads back
 * a frame with the same command name and, for some commands, a length-prefixed binary payload
 * checked by CRC32. The reply lands in the shared fields respParameter0, respParameter1, respBytes
 * and readCount, which the next step reads, so exchanges must run strictly one after another. Stop
 * sets a volatile flag that the file loop checks between files.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Text;
using System.Linq;
using System.Media;

namespace TcuRead
{
    class SerialThread
    {
        //--
        // AE_ACTION_CODES
        //--
        public const uint AC_GET_STATUS = 0;
        /// <summary>
        /// Each code selects one branch of the switch in Execute.
        /// </summary>
        public const uint AC_GET_FILES_COUNT = 1;
        public const uint AC_GET_FILES = 2;

        //------

        private Func<int, int, int, string, bool> UpdateMainStatus;

        /// <summary>
        /// Supplied by the caller; Open sets its name and opens it, and Close closes it at the end
        /// of Execute.
        /// </summary>
        SerialPort port;

        /// <summary>
        /// Length of the last binary payload read by GetBytesFromTcu; it is also reported as the
        /// byte count on success.
        /// </summary>
        private int readCount;
        private byte[] ecrMsg;
        /// <summary>
        /// Volatile because Stop is meant to be called from another thread while the file loop
        /// polls this flag.
        /// </summary>
        private volatile bool shouldStop;
        private bool stoppedByTheUser;

        private string path;
        /// <summary>
        /// First and last file index requested; GetFilesContent clamps both in place to the
        /// device's file count.
        /// </summary>
        private uint p0;
        private uint p1;
        /// <summary>
        /// The two numeric fields of the last reply frame, e.g. the file count for GFN or the name
        /// length for GFD.
        /// </summary>
        private uint respParameter0;
        private uint respParameter1;
        /// <summary>
        /// Payload of the last binary reply; each exchange with binary data replaces it, so values
        /// must be used before the next call.
        /// </summary>
        private byte[] respBytes;

        public void Execute(SerialPort _port, string _portName,
                                string _actionCaption, uint actionCode,
                                    uint _p0, uint _p1,
                                        string _path, Func<int, int, int, string, bool> _UpdateMainStatus)
        {
            try
            {
                // Update parameters
                this.UpdateMainStatus = _UpdateMainStatus;
                // These fields must be set before Open, because Open and every later step report
                // through UpdateMainStatus.
                this.port = _port;
                this.path = _path;
                this.p0 = _p0;
                this.p1 = _p1;

                // Initialize
                int actionResult = 0;

                // Start printing
                Debug("\r\n" + _actionCaption + "\r\n");

                // Open has already reported its own failure; this returns without the final
                // OK/ERROR callback.
                if (!Open(_portName))
                {
                    Debug("Cannot open port" + _portName + "\r\n");
                    return;
                }

                //------
                // SELECT ACTION TO RUN
                //------

                switch (actionCode)
                {
                    // GST: reads and prints the device's status text.
                    case AC_GET_STATUS:
                        actionResult = GetStatus();
                        break;
                    // GFN only: reports the number of files the device holds.
                    case AC_GET_FILES_COUNT:
                        actionResult = GetFilesCount();
                        break;
                    // Downloads files p0..p1 and saves each one as XML under path.
                    case AC_GET_FILES:
                        actionResult = GetFilesContent();
                        break;
                    default:
                        // An unknown code leaves actionResult at 0, which lands in the time-out
                        // branch below.
                        break;
                }

                // The port is closed before reporting so the caller may reuse it as soon as the
                // final callback arrives.
                Close();

                // Positive means success: 1 from GetStatus and GetFilesCount, the file count from
                // GetFilesContent. 0 comes from a read exception (time-out) and negative values
                // from protocol or save failures.
                if (actionResult > 0)
                {
                    UpdateMainStatus(2, 100, 100, null);
                    Thread.Sleep(300);

                    // GetFilesContent returns a positive count even when the loop was cut short,
                    // so this flag picks the message.
                    if (!stoppedByTheUser)
                    {
                        UpdateMainStatus(0, readCount, 0, "\r\nOK\r\n");
                    }
                    else
                    {
                        UpdateMainStatus(0, 0, 0, "\r\nTerminated on user demand...OK\r\n");
                    }
                }
                else
                {
                    if (actionResult != 0)
                    {
                        UpdateMainStatus(-1, 0, 0, "\r\n\r\nERROR!!!\r\n\r\n");
                    }
                    else
                    {
                        UpdateMainStatus(-1, 0, 0, "\r\n\r\nTIME OUT!!!\r\n\r\n");
                    }
                }
            }
            catch
            {
                // Any exception not caught deeper lands here, possibly with the port still open.
                UpdateMainStatus(-1, readCount, 0, "\r\n\r\nERROR!!!\r\n\r\n");
            }
        }
        public int GetStatus()
        {
            UpdateMainStatus(2, 0, 100, null);

            // Send command, wait for response
            int returnValue = ExchangeMessages("GST", 0, 0, null, 3000, true);
            if (returnValue < 1)
            {
                Debug("Error reading status");
                return returnValue;
            }

            // Ok data line received from TCU
            string s = Encoding.UTF8.GetString(this.respBytes, 0, this.respBytes.Length);
            // Splits on any of CRLF, CR or LF so each device line prints separately.
            string[] st = s.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            Debug("\r\nAEE Info:\r\n");
            for (int i = 0; i < st.Length; i++)
            {
                Debug(st[i] + "\r\n");
            }

            UpdateMainStatus(2, 100, 100, null);
            return 1;
        }
        public int GetFilesCount()
        {
            // Send command, wait for response
            int returnValue = ExchangeMessages("GFN", 0, 0, null, 3000, false);
            if (returnValue < 1)
            {
                Debug("Error reading status");
                return returnValue;
            }

            UpdateMainStatus(4, (int)this.respParameter0, 0, null);

            // Return
            return 1;
        }
        public int GetFilesContent()
        {
            UpdateMainStatus(2, 0, 100, null);

            // Send command, wait for response
            int returnValue = ExchangeMessages("GFN", 0, 0, null, 3000, false);
            if (returnValue < 1)
            {
                Debug("Error reading status");
                return returnValue;
            }
            // Example: device reports 5 files, request p0 = 7, p1 = 2. p0 is clamped to 4, p1
            // stays 2, then p1 < p0 raises it to 4, so only index 4 is fetched.
            int totalCount = (int)this.respParameter0;
            UpdateMainStatus(4, totalCount, 0, null);
            // With no files there is nothing to clamp; returning 1 still counts as success.
            if (totalCount == 0) return 1;

            // What files are required?
            if ((int)this.p0 >= totalCount)  this.p0 = (uint)(totalCount - 1);
            if ((int)this.p1 >= totalCount)  this.p1 = (uint)(totalCount - 1);
            if (this.p1 < this.p0)      this.p1 = this.p0;
            // Get one by one
            int startIndex = (int)this.p0;
            int endIndex = (int)this.p1;
            int fileCountToGet = endIndex - startIndex + 1;
            for (int idx = startIndex; idx <= endIndex; idx++)
            {
                // Checked before each file, so a stop request lets the current file finish and the
                // count returned below still reads as success.
                if (this.shouldStop) { this.stoppedByTheUser = true; break; }
                // Get one file
                returnValue = GetOneFile((uint)idx, (idx == (totalCount - 1)));
                if (returnValue <= 0)
                {
                    // Every GetOneFile failure, whether time-out, CRC or save, is folded into -3
                    // here.
                    return -3;
                }
                UpdateMainStatus(2, idx - startIndex + 1, fileCountToGet, null);
            }

            // Return
            return fileCountToGet;
        }
        /// <summary>
        /// Needs two exchanges per file: GFD returns a record whose last respParameter1 bytes hold
        /// the file name, then GFC returns the content. Returns 1 when saved, -2 when the write
        /// fails, -1 on missing data or a failed content exchange, -3 on an exception, or the GFD
        /// result when that is 0 or below.
        /// </summary>
        private int GetOneFile(uint fileIndex, bool finishXmlRecord)
        {
            try
            {
                // Get file record
                int returnValue = ExchangeMessages("GFD", fileIndex, 0, null, 60000, true);
                if (returnValue <= 0)
                {
                    return returnValue;
                }
                // The name is cut from the payload's tail, so the payload must be at least as long
                // as the announced name length.
                if (this.respBytes == null || this.respBytes.Length < this.respParameter1)
                {
                    return -1; 
                }

                // Example: a 20-byte payload with respParameter1 = 8 yields the name from bytes 12
                // to 19.
                string pureFileName = Encoding.UTF8.GetString(this.respBytes, this.respBytes.Length - (int)this.respParameter1, (int)this.respParameter1);

                string saveFileName = this.path + pureFileName + ".xml";
                Debug(Form1.languageMsgs[(8 + Form1.languageOffset)] + " " + saveFileName + "   ");

                // Get file content
                returnValue = ExchangeMessages("GFC", fileIndex, 0, null, 5000, true);
                if (returnValue > 0)
                {
                    if (this.respBytes != null)
                    {
                        Debug(Form1.languageMsgs[(10 + Form1.languageOffset)] + "[" + Convert.ToString(fileIndex) + "] = " + Convert.ToString(this.respBytes.Length) + "B\r\n");

                        // Last record needs to finish xml record
                        if (finishXmlRecord)
                        {
                            // Appended after the content so the last saved file ends with a
                            // closing ROWS element.
                            byte[] endTag = Encoding.ASCII.GetBytes("</ROWS>");
                            return SaveBinaryFile(this.respBytes, endTag, saveFileName) ? 1 : -2;
                        }
                        // Middle records...
                        else
                        {
                            return SaveBinaryFile(this.respBytes, saveFileName) ? 1 : -2;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return -3;
            }
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file of the same name; any I/O exception gives
        /// false instead of propagating.
        /// </summary>
        private bool SaveBinaryFile(byte[] bytes0, byte[] bytes1, string filePath)
        {
            try
            {
                using (FileStream outFile = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    outFile.Write(bytes0, 0, bytes0.Length);
                    outFile.Write(bytes1, 0, bytes1.Length);
                    outFile.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        private bool SaveBinaryFile(byte[] bytes, string filePath)
        {
            try
            {
                using (FileStream outFile = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    outFile.Write(bytes, 0, bytes.Length);
                    outFile.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Open(string portName)
        {
            try
            {
                // Accepts names such as "COM3"; "COM" alone or any other prefix is refused before
                // touching the port.
                if ((portName.Length < 4) || (!portName.StartsWith("COM")))
                {
                    UpdateMainStatus(-1, 0, 0, "\r\nSerial port cannot be open!!!\r\n");
                    return false;
                }
                this.port.PortName = portName;
                try
                {
                    // Initial value only; each ExchangeMessages call sets its own read time-out.
                    this.port.ReadTimeout = 5000;
                    port.Open();
                    return true;
                }
                catch
                {
                    UpdateMainStatus(-1, 0, 0, "Port Open FAILED!!!\r\n");
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Errors while closing are swallowed so Execute always reaches its final report.
        /// </summary>
        public void Close()
        {
            try
            {
                if (this.port.IsOpen)
                {
                    port.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 1 for a text-only reply, the payload length when binary data is expected, 0 on a
        /// read time-out and negative values on send, frame or CRC errors. A zero-length payload
        /// also returns 0, which callers treat like a time-out.
        /// </summary>
        private int ExchangeMessages(string cmd, uint cmdParam0, uint cmdParam1, byte[] cmdData, uint rcvTimeOut, bool expectBinaryData)
        {
            int srcDataLen = 0;
            try
            {
                // Length of data if present
                if (cmdData != null)
                {
                    srcDataLen = cmdData.Length;
                }
                // SerialPort applies this limit to each ReadByte call, not to the whole reply.
                port.ReadTimeout = (int)rcvTimeOut;

                // Clean serial port first
                this.port.DiscardInBuffer();

                // Compose and send message
                if (!ComposeAndSend(cmd, cmdParam0, cmdParam1, cmdData, 0, srcDataLen))
                {
                    return -1;
                }

                // Get the ACK message from TCU
                int returnValue = GetMessageFromTcu(cmd);
                if (returnValue < 1)
                {
                    return returnValue;
                }

                // for certain commands we also expect binary data
                if (expectBinaryData)
                {
                    returnValue = GetBytesFromTcu();
                    if (returnValue < 1)
                    {
                        return returnValue;
                    }
                }

                return returnValue;
            }
            catch
            {
                Debug("Error processing serial port reception!!!");
                return -1;
            }
        }
        /// <summary>
        /// Writes the ASCII frame, e.g. "&lt;GFD;3;0&gt;" for cmd GFD and params 3 and 0. When data
        /// is given it follows as a 4-byte little-endian length, the data bytes and a 4-byte
        /// little-endian CRC32 of that data.
        /// </summary>
        private bool ComposeAndSend(string cmd, uint cmdParam0, uint cmdParam1, byte[] srcData, int srcDataOffset, int srcDataLen)
        {
            byte[] srcLenBytes = new byte[4];
            byte[] csum = new byte[4];

            try
            {
                // Compose < > message
                string message = "<" + cmd + ";" + cmdParam0.ToString() + ";" + cmdParam1.ToString() + ">";
                // Encode and send
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                port.Write(bytes, 0, bytes.Length);

                // Has the message any additional data to send?
                if ((srcData != null) && (srcDataLen != 0))
                {
                    // Send length of data
                    UintToByteArrayLittleEndian((uint)srcDataLen, srcLenBytes, 0);
                    port.Write(srcLenBytes, 0, 4);

                    // Send data
                    uint sum = CRC32.Calculate(srcData, srcDataOffset, srcDataLen);

                    port.Write(srcData, 0, srcDataLen);

                    UintToByteArrayLittleEndian(sum, csum, 0);
                    port.Write(csum, 0, 4);
                }
                return true;
            }
            catch
            {
                Debug("Serial Port Sending Message FAILED!");
                return false;
            }
        }
        /// <summary>
        /// Skips bytes until '&lt;', then collects up to 127 bytes until '&gt;'. Returns 1 after
        /// parsing, -2 if the frame has not exactly three fields, -3 if the name differs, -1 if no
        /// '&gt;' arrives in time, and 0 on any exception, including a non-numeric field.
        /// </summary>
        private int GetMessageFromTcu(string cmd)
        {
            try
            {
                // Set buffer variables
                UInt32 bytesInBuffer = 0;
                byte rcvByte;
                byte[] dataBytes = new byte[128];

                // Wait for '<'
                do
                {
                    rcvByte = (byte)port.ReadByte();
                }
                while (rcvByte != '<');
                // Save first RX'ed byte
                bytesInBuffer = 1;
                dataBytes[0] = (byte)'<';
                while (bytesInBuffer < 127)
                {
                    rcvByte = (byte)port.ReadByte();
                    dataBytes[bytesInBuffer++] = rcvByte;
                    if (rcvByte == '>')
                    {
                        // Drops the brackets: "<GFN;5;0>" is 9 bytes, so 7 bytes from index 1 give
                        // "GFN;5;0".
                        string res = Encoding.UTF8.GetString(dataBytes, 1, (int)bytesInBuffer - 2);

                        string[] cmd_params = res.Split(new Char[] { ';' });
                        if (cmd_params.Length != 3)                  return -2;
                        // The reply name is upper-cased before comparing, while cmd is compared as
                        // passed.
                        if (cmd_params[0].ToUpper() != cmd)          return -3;
                        respParameter0 = Convert.ToUInt32(cmd_params[1]);
                        respParameter1 = Convert.ToUInt32(cmd_params[2]);

                        return 1;
                    }
                }
                return -1;
            }
            catch
            {
                Debug("\r\nCOMMUNICATION ERROR: TIME OUT!!!\r\n");
                return 0;
            }
        }
        /// <summary>
        /// Reads a 4-byte little-endian length, that many payload bytes, then a 4-byte
        /// little-endian CRC32 of the payload. Returns the length on a match, -1 on a CRC mismatch
        /// and 0 on a time-out or other exception.
        /// </summary>
        private int GetBytesFromTcu()
        {
            try
            {
                // Set buffer variables
                byte[] len_bytes = new byte[4];
                for (uint i = 0; i < 4; i++)
                {
                    len_bytes[i] = (byte)(port.ReadByte());
                }
                readCount = (int)ByteArrayToUintLittleEndian(len_bytes, 0);

                this.respBytes = new byte[readCount];

                for (uint i = 0; i < readCount; i++)
                {
                    this.respBytes[i] = (byte)(port.ReadByte());
                }

                // Read CRC32
                for (uint i = 0; i < 4; i++)
                {
                    // The length buffer is reused for the checksum since the length is already
                    // decoded.
                    len_bytes[i] = (byte)(port.ReadByte());
                }
                UInt32 sum = ByteArrayToUintLittleEndian(len_bytes, 0);
                if (CRC32.Calculate(this.respBytes, 0, readCount) != sum) return -1;

                return readCount;
            }
            catch
            {
                Debug("\r\nCOMMUNICATION ERROR: TIME OUT!!!\r\n");
                return 0;
            }
        }

        /// <summary>
        /// Most significant byte first: bytes 12 34 56 78 give 0x12345678.
        /// </summary>
        public static uint ByteArrayToUintBigEndian(byte[] src, int offset)
        {
            uint intValue = 0;
            for (short i = 0; i < 4; i++)
            {
                intValue = (intValue << 8) | src[offset + i];
            }
            return intValue;
        }
        /// <summary>
        /// Fills dst[offset+3] down to dst[offset], so 0x12345678 becomes 12 34 56 78.
        /// </summary>
        public static void UintToByteArrayBigEndian(uint v, byte[] dst, int offset)
        {
            for (short i = 3; i >= 0; i--)
            {
                dst[offset + i] = (byte)(v & 0xff);
                v = v >> 8;
            }
        }
        /// <summary>
        /// Least significant byte first: bytes 12 34 56 78 give 0x78563412.
        /// </summary>
        public static uint ByteArrayToUintLittleEndian(byte[] src, int offset)
        {
            uint intValue = 0;
            for (short i = 3; i >= 0; i--)
            {
                intValue = (intValue << 8) | src[offset + i];
            }
            return intValue;
        }
        /// <summary>
        /// Writes the low byte first, so 0x12345678 becomes 78 56 34 12.
        /// </summary>
        public static void UintToByteArrayLittleEndian(uint v, byte[] dst, int offset)
        {
            for (short i = 0; i < 4; i++)
            {
                dst[offset + i] = (byte)(v & 0xff);
                v = v >> 8;
            }
        }
        /// <summary>
        /// Copies one element at a time; an out-of-range index is caught and reported, returning
        /// false.
        /// </summary>
        private bool CopyByteArray(byte[] src, uint srcOffset, uint count, byte[] dst, uint dstOffset)
        {
            try
            {
                for (uint i = 0; i < count;i++)
                {
                    dst[dstOffset + i] = src[srcOffset + i];
                }
                return true;
            }
            catch
            {
                Debug("\r\nSYSTEM ERROR: Array copy FAILED!!!\r\n");
                return false;
            }
        }

        public void Stop()
        {
            // Only sets the flag; the file loop sees it before its next file.
            this.shouldStop = true;
        }
        private void Debug(string s)
        {
            // Status kind 1 carries plain log text with zero counters.
            UpdateMainStatus(1, 0, 0, s);
        }
    }
}
