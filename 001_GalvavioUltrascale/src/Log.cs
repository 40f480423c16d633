/*
 * LogSettings holds the log path, a base file name and a level. Setting any level other than None
 * fills in a default path when none is set, so LogFileName must be assigned before LogLevel to
 * affect that path. Log writes each message with a process, thread and time prefix to that path.
 * It uses one shared FileStream that is opened on the first write passing the level check and then
 * kept open. Each public Log method checks Settings.Log.LogLevel against its own threshold before
 * doing anything.
 */
using System;

namespace Galvavio.Ultrascale
{
    public class LogSettings
    {
        /// <summary>
        /// logFile is the full path Log opens. logFileName is only the base name used when that
        /// path is built.
        /// </summary>
        private string logFile;
        private LogLevel logLevel;
        private string logFileName;

        public string LogFile
        {
            get { return this.logFile; }
            set { this.logFile = value; }
        }

        public string LogFileName
        {
            get { return this.logFileName; }
            set
            {
                this.logFileName = value;
            }
        }

        public LogLevel LogLevel
        {
            get { return this.logLevel; }
            set
            {
                this.logLevel = value;
                
                // The default is built only while logFile is null or empty. Once it is set, later
                // changes to LogFileName or later level changes do not rebuild it.
                if (logLevel != LogLevel.None)
                {
                    if(this.logFile == null || this.logFile == "")
                        this.logFile = GetDefaultLogFile();
                }
            }
        }

        /// <summary>
        /// The path is built from CommonApplicationData, then Galvavio\Log, then
        /// base-year-month-day.log. Month and day are padded, so month 3 and day 5 give "-03-05".
        /// </summary>
        string GetDefaultLogFile()
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            string baseName = null;
            // Only null falls back to the assembly name. An empty logFileName gives a file name
            // that starts with "-".
            if (logFileName == null)
            {
                System.Reflection.Assembly dllAssembly = System.Reflection.Assembly.GetEntryAssembly();
                if (dllAssembly == null) dllAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                if (dllAssembly == null)
                    throw new Exception("Cannot get current assembly name. " +
                        "Please specify a log file name.");

                string fileName = dllAssembly.FullName;
                if (fileName == null || fileName.Length <= 0)
                    throw new Exception("Cannot get current assembly name. " +
                        "Please specify a log file name.");
                
                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=..." and
                // only the part before the first comma is kept, for example "App".
                if (fileName.IndexOf(",") != -1)
                    fileName = fileName.Split(',')[0];

                baseName = fileName;
            }
            else
                baseName = logFileName;

            // The date is taken when the level is set, so a long-running process keeps writing to
            // the file named for that day.
            DateTime now = DateTime.Now;
            return String.Format("{0}\\Galvavio\\Log\\{1}-{2}-{3,2:00}-{4,2:00}.log",
                folder, baseName, now.Year, now.Month, now.Day );
        }
    }

    internal class Log
    {
        /// <summary>
        /// stm is shared by all threads. It is created and used only under the lock in log, and no
        /// shown code closes it.
        /// </summary>
        static System.IO.FileStream stm = null;
        /// <summary>
        /// The header with the assembly path and version is added only to the first message written
        /// after the type is loaded.
        /// </summary>
        static bool firstLog = true;

        public static void Error(string message)
        {
            // Each method writes when the level is at least its threshold. Errors,
            // ErrorsAndWarnings, AllExceptTrace and All therefore have to be in rising order for
            // the levels to nest.
            if (Settings.Log.LogLevel < LogLevel.Errors) return;
            log("ERR  :" + message);
        }
        public static void Error(Exception e)
        {
            if (Settings.Log.LogLevel < LogLevel.Errors) return;
            log("ERR  :" + e.ToString());
        }
        public static void Info(string message)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace) return;
            log("INFO :" + message);
        }
        public static void Info(string message, object p1)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace) return;
            // A format string whose placeholders do not match throws FormatException here, before
            // log's try block is reached.
            log("INFO :" + String.Format(message, p1));
        }
        public static void Info(string message, object p1, object p2)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace) return;
            log("INFO :" + String.Format(message, p1, p2));
        }
        public static void Info(string message, object p1, object p2, object p3)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace) return;
            log("INFO :" + String.Format(message, p1, p2, p3));
        }
        public static void Warning(string message)
        {
            if (Settings.Log.LogLevel < LogLevel.ErrorsAndWarnings) return;
            log("WARN :" + message);
        }
        public static void Trace(string message)
        {
            if (Settings.Log.LogLevel < LogLevel.All) return;

            log("TRACE:" + message);
        }

        private static void log(string message)
        {
            try
            {
                int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                DateTime now = DateTime.Now;
                // D04 pads the ids to four digits, so process 312 and thread 7 at 09:05:03 give
                // "0312/0007-09:05:03 - ". Only the time is written, and the date lives in the
                // file name.
                message = String.Format("{0:D04}/{1:D04}-{2,2:00}:{3,2:00}:{4,2:00} - {5}\r\n",
                    processId, threadId, now.Hour, now.Minute, now.Second, message );

                lock (typeof(Log))
                {
                    // The flag is cleared before the write. If that write fails, the header is not
                    // tried again.
                    if (firstLog)
                    {
                        firstLog = false;
                        string header = String.Format("Assembly path: {0}\r\n", System.Reflection.Assembly.GetExecutingAssembly().Location);
                        Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                        header += String.Format("Assembly version: {0}\r\n", assemblyVersion.ToString());
                        message = header + message;
                    }

                    byte[] buf = System.Text.Encoding.UTF8.GetBytes(message);
                    if (stm == null)
                    {
                        // FileMode.Append creates the file if needed, but FileStream does not
                        // create folders, so a missing Galvavio\Log folder throws.
                        // FileShare.ReadWrite lets other processes open the same file at the same
                        // time.
                        stm = new System.IO.FileStream(Settings.Log.LogFile,
                            System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite, 1024);
                    }
                    // Seeks to the end before each write because another process sharing the file
                    // may have appended since the last write.
                    stm.Seek(0, System.IO.SeekOrigin.End);
                    stm.Write(buf, 0, buf.Length);
                    // Flushes after every message so each line reaches the file before the lock is
                    // released.
                    stm.Flush();
                }
            }
            catch (Exception e)
            {
                // Any failure, including opening the file, is wrapped and rethrown. A logging
                // error therefore reaches whoever called Error, Info, Warning or Trace.
                String msg = String.Format("An error has occuring while writing the log file '{0}'. " +
                    "Make sure that the path is accessible, or disable logging.\n{1}",
                    Settings.Log.LogFile, e);
                throw new Exception(msg, e);
            }
        }
    }
}
