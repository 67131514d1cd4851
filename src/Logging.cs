using System;
using System.IO;

namespace Splash
{
    public interface ILogger
    {
        void WriteLine(string text);
    }

    /// <summary>
    /// Discards everything; used until the real logs are opened
    /// </summary>
    public class NullLogger : ILogger
    {
        public void WriteLine(string text)
        { }
    }

    /// <summary>
    /// Appends time-stamped lines to a text file.  If append is false the file is started afresh
    /// </summary>
    public class FileLogger : ILogger
    {
        private readonly string m_File;
        private readonly object m_Lock = new object();

        public FileLogger(string file, bool append)
        {
            m_File = file;
            if (!append && File.Exists(file))
                File.Delete(file);
        }

        public void WriteLine(string text)
        {
            lock (m_Lock)
            {
                try
                {
                    File.AppendAllText(m_File, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
                catch (IOException)
                { }
            }
        }
    }
}
