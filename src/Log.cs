/*
 * Appends timestamped lines to Log.txt, resolved against the process's current directory. The
 * static constructor opens the file once, starts it afresh when it exceeds 2 MB and writes a
 * session header; Write then adds one line per message. Every error is swallowed: if opening
 * fails, writer stays null and each Write quietly does nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CR_Commenter
{
    public class Log
    {
        private const string LogFilename = "Log.txt";
        private static StreamWriter writer;

        static Log()
        {
            try
            {
                // must share read/write to handle multiple log instances
                FileStream fileStream = new FileStream(LogFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                // 2 * 1024 * 1024 = 2,097,152 bytes. Above that size, FileMode.Create reopens the
                // file truncated to zero length.
                if (fileStream.Length > 2 * 1024 * 1024)
                {
                    fileStream.Close();
                    fileStream = new FileStream(LogFilename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                }
                // A new or truncated file gets Encoding.UTF8, which writes a byte order mark at
                // the start. Appending to existing content uses the default encoding, which writes
                // no mark, so no mark lands mid-file.
                if (fileStream.Length == 0)
                {
                    writer = new StreamWriter(fileStream, Encoding.UTF8);
                }
                else
                {
                    writer = new StreamWriter(fileStream);
                }
                // OpenOrCreate leaves the position at 0, so without this seek new text would
                // overwrite the old log. AutoFlush pushes each line out, since the writer is never
                // closed.
                writer.BaseStream.Seek(0, SeekOrigin.End);
                writer.AutoFlush = true;
                writer.WriteLine("");
                writer.WriteLine("/// Session started at: " + DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00") + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00"));
                writer.WriteLine("/// " + Application.ProductName + " v" + Application.ProductVersion);
                writer.WriteLine("");
            }
            catch
            {
            }
        }

        public static void Write(string message)
        {
            try
            {
                DateTime now = DateTime.Now;
                // The prefix looks like "[09:05:03] ", with the hour, minute and second each
                // padded to two digits.
                string messageWithTimeStamp = "[" + now.Hour.ToString("00") + ":" + now.Minute.ToString("00") + ":" + now.Second.ToString("00") + "] " + message;
                writer.WriteLine(messageWithTimeStamp);
            }
            catch
            {
            }
        }
    }
}
