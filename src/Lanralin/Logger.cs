using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Lanralin
{
    /// <summary>
    /// The program log: every line goes to Trace and to the day's log file, Logs/Ace_yyyyMMdd.log
    /// under the user data folder (AceFile.UserAppData). Lines are buffered; errors, warnings and
    /// exceptions flush at once, the rest on Flush or at exit. Verbose lines only when Verbose is on.
    /// </summary>
    public static class Logger
    {
        static readonly object s_Lock = new object();
        static StreamWriter s_Writer;
        static string s_FileName;
        static bool s_ExitHooked;

        /// <summary>Whether verbose lines are written too (AceLoggerOptions.Verbose); off by default.</summary>
        public static bool Verbose { get; set; }

        public static void WriteError(string format, params object[] args)
        {
            Write(TraceEventType.Error, format, args);
        }

        public static void WriteWarning(string format, params object[] args)
        {
            Write(TraceEventType.Warning, format, args);
        }

        public static void WriteInfo(string format, params object[] args)
        {
            Write(TraceEventType.Information, format, args);
        }

        public static void WriteVerbose(string format, params object[] args)
        {
            Write(TraceEventType.Verbose, format, args);
        }

        /// <summary>A plain line with no level.</summary>
        public static void WriteLine(string format, params object[] args)
        {
            Write(0, format, args);
        }

        /// <summary>Logs the exception as an error; returns the text logged.</summary>
        public static string WriteException(Exception e)
        {
            return WriteException(e, null, TraceEventType.Error);
        }

        public static string WriteException(Exception e, string message)
        {
            return WriteException(e, message, TraceEventType.Error);
        }

        public static string WriteException(Exception e, string message, TraceEventType level)
        {
            string text = e == null ? "(null exception)" : e.ToString();
            if (!string.IsNullOrEmpty(message)) text = message + ": " + text;
            Write(level, "{0}", text);
            return text;
        }

        public static void WriteVerboseException(Exception e, string message)
        {
            WriteException(e, message, TraceEventType.Verbose);
        }

        /// <summary>Adds the text to the log file as is.</summary>
        public static void AddToLogFile(string text)
        {
            lock (s_Lock)
            {
                StreamWriter w = GetWriter();
                if (w != null) w.WriteLine(text);
            }
        }

        public static void Flush()
        {
            lock (s_Lock)
            {
                if (s_Writer == null) return;
                try { s_Writer.Flush(); }
                catch (IOException) { }
            }
        }

        static void Write(TraceEventType level, string format, params object[] args)
        {
            if (level == TraceEventType.Verbose && !Verbose) return;
            string msg = format ?? "";
            if (args != null && args.Length > 0)
            {
                try { msg = string.Format(format, args); }
                catch (FormatException) { msg = format + " " + string.Join(", ", args); }
            }
            var sb = new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            sb.Append(' ');
            if (level != 0) sb.Append('[').Append(level).Append("] ");
            sb.Append(msg);
            string line = sb.ToString();

            Trace.WriteLine(line);
            lock (s_Lock)
            {
                StreamWriter w = GetWriter();
                if (w == null) return;
                try
                {
                    w.WriteLine(line);
                    if (level == TraceEventType.Error || level == TraceEventType.Warning || level == TraceEventType.Critical)
                        w.Flush();
                }
                catch (IOException) { }
            }
        }

        /// <summary>The writer of today's file, opened (or reopened after midnight) on demand; null when it cannot be opened.</summary>
        static StreamWriter GetWriter()
        {
            string dir = Path.Combine(AceFile.Instance.UserAppData, "Logs");
            string file = Path.Combine(dir, "Ace_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            if (file == s_FileName) return s_Writer;
            try
            {
                if (s_Writer != null) s_Writer.Dispose();
                s_Writer = null;
                s_FileName = file;
                Directory.CreateDirectory(dir);
                s_Writer = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false));
                if (!s_ExitHooked)
                {
                    AppDomain.CurrentDomain.ProcessExit += delegate { Flush(); };
                    s_ExitHooked = true;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Logger: cannot open " + file + ": " + e.Message);
            }
            return s_Writer;
        }
    }
}
