/*
 * Writes timestamped, indented log lines into a named 1 MiB memory-mapped region and, when a base
 * name or the Tiki flag is set, appends them to a log file too. The constructor opens the shared
 * view; InitEasyLog starts the timer, fixes the file name and deletes any old file; Log then
 * writes to both targets. A LogNest in a using block shifts lines right, and EndLog releases the
 * writer, view and mapping.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;

namespace TuneBrowserCS
{
    internal class EasyLog
    {
        public enum LogType
        {
            EZLog,
            User
        }

        private int m_nLogNest;
        private string m_strLogNest = "";

         string m_strLogFileNameBase = "";
        private string m_strLogFile = "";
        private bool m_fLogToFile;
        protected bool m_fTiki;

        string m_strLogFileNameTail = "";
        protected System.Diagnostics.Stopwatch m_timer = new Stopwatch();

        MemoryMappedFile m_mmfile;
        Stream m_mmStream;
        StreamWriter m_logWriter;

        LogType m_logType;

        public EasyLog(string smemname)
        {
            // CreateOrOpen joins an existing mapping of this name, so other processes opening it
            // share the text, which is written sequentially from the start of the view.
            m_mmfile = MemoryMappedFile.CreateOrOpen(smemname, 1048576);
            m_mmStream = m_mmfile.CreateViewStream();
            m_logWriter = new StreamWriter(m_mmStream, Encoding.UTF8);
        }

        public void EndLog()
        {
            // Closing the writer first flushes it into the view before that view is released; the
            // nulled fields make Log skip the shared-memory write afterwards.
            if (m_logWriter != null)
            {
                m_logWriter.Close();
                m_logWriter = null;
            }
            if (m_mmStream != null)
            {
                m_mmStream.Close();
                m_mmStream = null;
            }

            if (m_mmfile != null)
            {
                m_mmfile.Dispose();
                m_mmfile = null;
            }
        }

        // tailer は EZLog/User は自動で与えるので指定する必要なし
        public void InitEasyLog(LogType type, string strLogBase, string tailer, bool fTiki)
        {
            m_timer.Start();
            m_logType = type;
            m_strLogFileNameBase = strLogBase;
            m_strLogFileNameTail = tailer;
            // A true fTiki on its own also enables file output, and that file then goes to the
            // temp folder.
            m_fLogToFile = !String.IsNullOrEmpty(m_strLogFileNameBase);
            m_fTiki = fTiki;

            m_strLogFile = MakeLogFileName();
            if (!String.IsNullOrEmpty(m_strLogFile))
            {
                if (File.Exists(m_strLogFile))
                    File.Delete(m_strLogFile);
            }

            if (m_logType == LogType.EZLog)
            {
                Log("- Time   : " + DateTime.Now.ToString());
                Log("- LogBase: " + m_strLogFileNameBase);
                Log("- Tailer : " + tailer);
                Log("- Type   : " + type.ToString());
                Log("- Tiki   : " + m_fTiki.ToString());
            }
        }


        /// <summary>
        /// Tail "abc", type EZLog and base "C:\logs\app" give "C:\logs\app.CS.abc.EZLog.log"; an
        /// empty tail and base with type User give the temp path plus "TBAppl.CS.User.log".
        /// </summary>
        public string MakeLogFileName()
        {
            string rval = m_strLogFileNameTail;
            if (!String.IsNullOrEmpty(rval))
            {
                rval += ".";
            }
            rval += (m_logType == LogType.EZLog ? "EZLog" : "User");

            if (String.IsNullOrEmpty(m_strLogFileNameBase))
            {
                return System.IO.Path.GetTempPath() + "TBAppl.CS." + rval + ".log";
            }
            else
            {
                return m_strLogFileNameBase + ".CS." + rval + ".log";
            }
        }

        public void Log(string s)
        {
            // At 1234 ms and depth 2 this yields "00001234: | | text" plus a newline; Flush pushes
            // each line into shared memory at once.
            string result = m_timer.ElapsedMilliseconds.ToString("D8")
                    + ": " + m_strLogNest + s + "\n";
            if (m_logWriter != null)
            {
                m_logWriter.Write(result);
                m_logWriter.Flush();
            }

            if (m_fLogToFile || m_fTiki)
            { 
                if (!String.IsNullOrEmpty(m_strLogFile))
                {
                    File.AppendAllText(m_strLogFile, result);
                }
            }
        }

        public void IncLogNest()
        {
            ++m_nLogNest;
            UpdateLogNestHeader();
        }
        public void DecLogNest()
        {
            --m_nLogNest;
            UpdateLogNestHeader();
        }

        private void UpdateLogNestHeader()
        {
            m_strLogNest = "";
            // The prefix is one "| " per level, so a depth of zero or below gives no prefix.
            for (int i = 0; i < m_nLogNest; ++i)
            {
                m_strLogNest += "| ";
            }
        }

        /// <summary>
        /// Restores the previous depth when its using block exits, even through an exception.
        /// </summary>
        public class LogNest : IDisposable
        {
            EasyLog m_s;
            public LogNest (EasyLog s)
            {
                m_s = s;
                m_s.IncLogNest();
            }

            void IDisposable.Dispose()
            {
                m_s.DecLogNest();
            }
        }

    }
}
