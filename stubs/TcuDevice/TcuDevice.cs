// Stand-in for the TCU device, not part of TcuRead: answers TcuRead's commands
// on its end of a pseudo serial line, serving the *.xml files of a folder as the device's log files.
// Usage: mono TcuDevice.exe LINE FOLDER
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TcuRead
{
    public static class TcuDevice
    {
        public static void Main(string[] args)
        {
            Serve(args[0], args[1]);
        }

        // Answers "<CMD;p0;p1>" with "<CMD;r0;r1>", then for GST, GFD and GFC a block:
        // 4-byte little-endian length, the bytes, 4-byte little-endian CRC32 of the bytes.
        // Ends when the line closes.
        public static void Serve(string line, string folder)
        {
            try
            {
                // One stream a direction: a FileStream's one buffer would send read bytes back
                using (FileStream input = new FileStream(line, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream output = new FileStream(line, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    string request;
                    while ((request = ReadRequest(input)) != null)
                    {
                        string[] fields = request.Split(';');
                        string[] files = Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray();
                        int index = int.Parse(fields[1]);
                        switch (fields[0])
                        {
                            case "GST":
                                long total = files.Sum(f => new FileInfo(f).Length);
                                string info = "TCU stand-in\r\nFolder: " + folder + "\r\nFiles: " + files.Length + "\r\nBytes: " + total;
                                Answer(output, "GST", 0, 0, Encoding.UTF8.GetBytes(info));
                                break;
                            case "GFN":
                                Answer(output, "GFN", files.Length, 0, null);
                                break;
                            case "GFD":
                                byte[] name = Encoding.UTF8.GetBytes(Path.GetFileNameWithoutExtension(files[index]));
                                Answer(output, "GFD", index, name.Length, name);
                                break;
                            case "GFC":
                                Answer(output, "GFC", index, 0, File.ReadAllBytes(files[index]));
                                break;
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The line was closed
            }
        }

        private static string ReadRequest(Stream stream)
        {
            int b;
            do
            {
                b = stream.ReadByte();
            }
            while (b >= 0 && b != '<');

            StringBuilder request = new StringBuilder();
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '>') return request.ToString();
                request.Append((char)b);
            }
            return null;
        }

        private static void Answer(Stream stream, string cmd, int r0, int r1, byte[] block)
        {
            byte[] header = Encoding.UTF8.GetBytes("<" + cmd + ";" + r0 + ";" + r1 + ">");
            stream.Write(header, 0, header.Length);
            if (block != null)
            {
                stream.Write(BitConverter.GetBytes(block.Length), 0, 4);
                stream.Write(block, 0, block.Length);
                stream.Write(BitConverter.GetBytes(CRC32.Calculate(block, 0, block.Length)), 0, 4);
            }
            stream.Flush();
        }
    }
}
