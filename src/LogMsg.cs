using System;
using System.Threading;
using System.IO;

namespace Evrinex
{
    /// <summary>Log message class for logging with .NET</summary>
    /// <remarks>
    ///     The log entries created by assembly Evrinex.LogMsg.cs are read by the 
    ///     EvrinexLogView program written for reading and printing LogMsg formatted log files. It
    ///     is a good idea to do example logging calls in new projects and then run them through
    ///     EvrinexLogView to make sure everything works and is as expected. There are new options
    ///     in EvrinexLogView making it a lot easier to work with the log files.
    /// </remarks>
    public class LogMsg
    {
        /// <summary>value to pass to disable logging</summary>
        public const int NoLogging = -1;
        /// <summary>Low bound on logging verbosity</summary>
        public const int MinVerbosity = 0;
        /// <summary>High bound on logging verbosity</summary>
        public const int MaxVerbosity = 9;
        /// <summary>Maximum logging verbosity</summary>
        public const int LogVerbose = 9;
        /// <summary>Lowest level to set logging verbosity</summary>
        public const int LogTerse = 0;
        /// <summary>Default logging verbosity</summary>
        public const int LogDefault = 4;
        /// <summary>Error messages should always be logged</summary>
        public const int LogError = 0;
        /// <summary>Warning messages should usually be logged</summary>
        public const int LogWarning = 2;
        /// <summary>High value for this type of messages for compatibility with old log files</summary>
        public const int LogEntryExit = 6;

        /// <summary>Enum for types of log messages</summary>
        public enum LogEntryType {MethodEntry=0, MethodExit, Event, Warning, Error, Data};
        /// <summary>The type of log message</summary>
        protected LogEntryType MsgType;

        /// <summary>Importance of message, gates if to log.</summary>
        protected int Verbosity;

        /// <summary>Log entry message.</summary>
        protected String Msg;
        /// <summary>Time when LogMsg was created</summary>
        protected DateTime TimeStamp;
        /// <summary>The thread hash code for the thread the message was generated in</summary>
        protected int ThreadId;

        /// <summary>Log verbosity</summary>
        private static int LogVerbosity = LogMsg.NoLogging;

        /// <summary>True if log file open for writing.</summary>
        private static bool LogWriterOpen = false;
        /// <summary>Log file.</summary>
        private static System.IO.StreamWriter LogWriter;

        /// <summary>Object for locking the log for one thread at a time</summary>
        private static object LogLock = new Object();

        /// <summary>the name of the log file</summary>
        private static String LogFileName = "SigPlusNET";
        /// <summary>the base file name (log, bak)</summary>
        private static String LogFileBaseName;
        /// <summary>Files simply get too big for the editor to open them.</summary>
        private static int MaxLogFileSize = 1048576;
        /// <summary>Where to put the log file</summary>
        private static String LogFilePath = @".\";
        /// <summary>Estimated consumed size of log file</summary>
        private static int LogFileSize = 0;

        /// <summary>
        /// LogMsg (Default constructor) creates the object only
        /// </summary>
        public LogMsg()
        {
            // Create a LogMsg object
            // Set default message parameters
            this.Verbosity = LogMsg.LogDefault;
            this.MsgType = LogMsg.LogEntryType.Event;
            this.Msg = null;
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        /// <summary>
        /// LogMsg (Constructor) create a log message only for the stuff you pass to it
        /// </summary>
        /// <param name="Message">
        /// A short message describing why this method is here
        /// </param>
        public LogMsg(String Message) 
        {
            // Create a LogMsg object
            // Set default message parameters
            this.Verbosity = LogMsg.LogDefault;
            this.MsgType = LogMsg.LogEntryType.Event;
            this.Msg = Message;
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        /// <summary>
        /// LogMsg (Constructor) create a log message only for the stuff you pass to it
        /// </summary>
        /// <param name="MsgVerbosity">
        /// Which messages should we log, the more important the lower the level
        /// </param>
        /// <param name="Message">
        /// A short message describing why this method is here
        /// </param>
        public LogMsg(int MsgVerbosity, String Message) 
        {
            // Create a LogMsg object
            // Set default message parameters
            this.Verbosity = MsgVerbosity;
            this.MsgType = LogMsg.LogEntryType.Event;
            this.Msg = Message;
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        /// <summary>
        /// LogMsg (Constructor) create a log message only for the stuff you pass to it
        /// </summary>
        /// <param name="MsgVerbosity">
        /// Which messages should we log, the more important the lower the level
        /// </param>
        /// <param name="Message">
        /// A short message describing why this method is here
        /// </param>
        /// <param name="Type">
        /// What kind of event to record
        /// </param>
        public LogMsg(int MsgVerbosity, String Message, LogEntryType Type) 
        {
            // Create a LogMsg object
            // Set Message parameters
            this.Verbosity = MsgVerbosity;
            this.MsgType = Type;
            this.Msg = Message;
            this.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Determine if we should or should not log this message
        /// </summary>
        /// <returns>true if the message verbosity is within the log verbosity</returns>
        protected bool NotToVerbose() 
        {
            // Lower numbers are more important, so a message passes when its level is at or below
            // the global level; with the global level at NoLogging (-1), every message from level
            // 0 up is rejected.
            if (this.Verbosity > LogMsg.LogVerbosity) {
                return false;
            } 
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Log a message to the log
        /// </summary>
        /// <remarks>
        /// Good common place for a breakpoint during debug
        /// </remarks>
        public void Log() 
        {
            // Log a message to the log
            LogMsg.LogIt(this);
        }
        /// <summary>
        /// LogMsg
        /// Initializes the log file
        /// </summary>
        /// <param name="FileName">name of log file to open</param>
        /// <returns>true if the log file was opened</returns>
        /// <remarks>
        /// Initialize log file reset the log file logging level if necessary.
        /// </remarks>
        public static bool InitLogWriter(String FileName) 
        {
            // Fill in the log file name
            LogMsg.LogFileBaseName = LogFilePath + FileName;
            // The base name is kept without extension so rollover can derive the backup name from
            // it.
            LogMsg.LogFileName = LogMsg.LogFileBaseName + ".log";
            // If log isn't closed close it.
            if (LogMsg.LogWriterOpen)
            {
                // Close good if closes bad if throws exception
                LogMsg.CloseLogWriter();
            }
            try
            {
                // Open log in append mode
                LogMsg.LogWriter = new StreamWriter(LogMsg.LogFileName, true);
                // AutoFlush makes each line reach the file as written, so the log survives a crash
                // at the cost of a write per message.
                LogMsg.LogWriter.AutoFlush = true;
                // Get the log file size
                GetLogFileSize();
            }
            catch
            {
                LogMsg.LogWriterOpen = false;
                return false;
            }
            LogMsg.LogWriterOpen = true;
            return true;
        }
        /// <summary> 
        /// LogMsg
        /// </summary>
        /// <remarks>
        /// Re-initialize opens the log file in append mode and assumes its already been initialized
        /// </remarks>
        public static bool InitLogWriter()
        {
            // If log isn't closed close it.
            if (LogMsg.LogWriterOpen)
            {
                // Close good if closes bad if throws exception
                LogMsg.CloseLogWriter();
            }
            try
            {
                // Open log in append mode
                LogMsg.LogWriter = new StreamWriter(LogMsg.LogFileName, true);
                LogMsg.LogWriter.AutoFlush = true;
                // Get the log file size
                GetLogFileSize();
            }
            catch
            {
                LogMsg.LogWriterOpen = false;
                return false;
            }
            LogMsg.LogWriterOpen = true;
            return true;
        }
        /// <summary>
        /// CloseLogWriter
        /// Close the log file
        /// </summary>
        public static void CloseLogWriter() 
        {
            // Close the log file if its open, under the lock so that no thread is writing to it
            lock (LogLock)
            {
                if (LogMsg.LogWriterOpen) 
                {
                    LogMsg.LogWriter.Close();
                    LogMsg.LogWriterOpen = false;
                }
            }
        }
        /// <summary>
        /// Init Logging with the default log file name
        /// </summary>
        /// <remarks>
        /// Set up the log verbosity and open the log
        /// </remarks>
        public static void InitLogging() 
        {
            InitLogging("SigPlusNET");
        }
        /// <summary>
        /// LogMsg
        /// </summary>
        /// <remarks>
        /// Log startup messages to the log file we just opened
        /// </remarks>
        private static void WriteLogHeader() 
        {
            // Insert a separator line several times to separate sessions.
            LogMsg separator = new LogMsg("***************************************************************************");
            separator.Log();
            separator.Log();
            separator.Log();
            separator.Log();
            // Ident our product with version number so I can track down bugs reported in the field.
            System.Reflection.Assembly evrinexLogMsg = System.Reflection.Assembly.GetExecutingAssembly();
            // Assembly name and version go into each session header so a log can be tied to the
            // build that wrote it.
            String ExecutableFileName = evrinexLogMsg.GetName().Name + " " + evrinexLogMsg.GetName().Version.ToString();
            // Log startup message
            (new LogMsg(ExecutableFileName + " Starting")).Log();
        }
        /// <summary>
        /// LogMsg
        /// Initializes logging
        /// </summary>
        /// <param name="LogFileName">File name of log file to open.</param>
        /// <remarks> Log info available so start Writing log file. Log Verbosity is checked to make sure the log is supposed to get written also.</remarks>
        public static void InitLogging(String LogFileName) 
        {            
            // There is nothing to log unless there is a verbosity level.
            if (LogMsg.LogVerbosity > 0) 
            {
                // We now have a log file name and verbosity, start logging
                // Initialize the log file
                LogMsg.InitLogWriter(LogFileName);
                // The header is written even if InitLogWriter failed; LogIt then drops it because
                // the writer is not open.
                WriteLogHeader();
            }
        }
        /// <summary>
        /// setLogVerbosity
        /// Set the log file verbosity
        /// </summary>
        /// <param name="NewVerbosity">Which messages should we log, the more important the lower the level</param>
        public static void SetLogVerbosity(int NewVerbosity) 
        {
            // The first positive level starts logging and opens the default file; zero or a
            // negative value while logging is still off leaves it off and opens nothing.
            if (LogVerbosity < 0)  
            {
                // This is the first time we've know what are verbosity is init the log
                if (NewVerbosity > 0)
                {
                    LogVerbosity = NewVerbosity;
                    LogMsg.InitLogging();
                }

            } 
            else 
            {
                // Once a level has been set, later calls only change the filter and never reopen
                // the file, even if the new level is negative.
                LogMsg.LogVerbosity = NewVerbosity;
            }
        }

        /// <summary>
        /// LogMsg
        /// Set the maximum log file size
        /// </summary>
        /// <param name="MaxSize">max number of characters in the logfile before rolling it over</param>
        public static void SetMaxLogFileSize(int MaxSize)
        {
            // Checked only in LogIt; FastLogIt adds to the size but never rolls over, so the file
            // can exceed this until the next LogIt.
            MaxLogFileSize = MaxSize;
        }
        /// <summary>
        /// LogMsg
        /// Set the path to the log file
        /// </summary>
        /// <param name="NewPath">path to folder to write the log to</param>
        /// <remarks>
        /// The path is used as given and prefixed to the log file name,
        /// so it should end in \ if it names a folder
        /// </remarks>
        public static void SetLogFilePath(String NewPath) 
        {
            // The path is concatenated directly, so "C:\logs" with name "X" gives "C:\logsX.log";
            // only InitLogWriter(String) picks up a new path.
            LogMsg.LogFilePath = NewPath;
        }
        /// <summary>
        /// LogMsg
        /// Set the size of the open log file
        /// </summary>
        /// <remarks>
        /// Find the file size and store it in private variable to 
        /// estimate if we should roll the log file
        /// </remarks>
        private static void GetLogFileSize() 
        {
            System.IO.FileInfo logFile = new System.IO.FileInfo(LogMsg.LogFileName);
            // The cast to int assumes the file stays under 2 GB, which holds while MaxLogFileSize
            // keeps it small.
            LogMsg.LogFileSize = (int) logFile.Length;
        }

        /// <summary>
        /// A failed write is not retried: the log is closed, so later calls return early until
        /// InitLogWriter succeeds again. A failure of the close itself is ignored.
        /// </summary>
        private static void CloseAfterFailedWrite()
        {
            LogMsg.LogWriterOpen = false;
            try
            {
                LogMsg.LogWriter.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// LogMsg
        /// write a message to the log file if conditions are right
        /// </summary>
        /// <param name="Msg">LogMsg to write to the log file if its verbosity allows</param>
        /// <remarks>
        /// Check to see if the log is open and the People really want us to log this stuff.
        /// </remarks>
        public static void LogIt(LogMsg Msg) 
        {
            // Logs the log entry if the verbose bit is set in the msg
            String WriteError = null;

            // Return right away if not verbose
            if (Msg.Verbosity > LogMsg.LogVerbosity) return;
            // Writing is skipped while the file is closed, so messages logged before InitLogWriter
            // succeeds are dropped, not queued.
            if (!LogMsg.LogWriterOpen)
            {
                return;
            }

            // Add a single logging message at a time to protect against multi-processing corruption
            Monitor.Enter(LogLock);
            try 
            {
                // Checked again under the lock, as another thread may have closed the log since
                if (!LogMsg.LogWriterOpen) return;
                // Set time stamp for a record of when this object was logged
                Msg.TimeStamp = DateTime.Now;
                // Init the message
                String logMsg = Msg.TimeStamp.ToString("o") + ":" + Msg.ThreadId.ToString("X8") + ":" + Msg.MsgType.ToString().PadLeft(12) + ":" + Msg.Msg;
                // Log it
                while (true)
                {
                    try 
                    {
                        LogMsg.LogWriter.WriteLine(logMsg);
                        break;
                    } 
                    catch (Exception e) 
                    {
                        WriteError = e.ToString();
                        break;
                    }
                }
                if (WriteError != null)
                {
                    CloseAfterFailedWrite();
                    return;
                }
            
                // Update the log file size
                LogFileSize += logMsg.Length;
                
                // If the log file is getting big it makes it hard to work with in the editor, roll it over.
                if (LogMsg.LogFileSize > LogMsg.MaxLogFileSize)
                {
                    // The writer must be closed before the move, because the open StreamWriter
                    // holds the file and the move would otherwise fail.
                    System.IO.FileInfo logFile = new System.IO.FileInfo(LogMsg.LogFileName);
                    try
                    {
                        LogMsg.LogWriter.Close();
                        // The backup name is the base name with "bak.log" appended, so base
                        // "SigPlusNET" rolls to "SigPlusNETbak.log"; only one backup is kept and the
                        // previous one is deleted first.
                        string backupFileName = LogMsg.LogFileBaseName +"bak.log";
                        System.IO.FileInfo saveLog = new System.IO.FileInfo(backupFileName);
                        if(saveLog.Exists)
                        {
                            saveLog.Delete();
                        }
                        logFile.MoveTo(backupFileName);
                        LogMsg.LogWriter = new StreamWriter(LogMsg.LogFileName, true);
                        LogMsg.LogWriter.AutoFlush = true;
                        LogMsg.LogFileSize = 0;
                        // WriteLogHeader logs through LogIt on this same thread; Monitor is
                        // re-entrant so taking LogLock again does not deadlock, and LogFileSize
                        // was zeroed first so the header cannot trigger a second rollover.
                        WriteLogHeader();
                    }
                    catch
                    {
                        // After a failed close, delete, move or reopen every later LogIt returns
                        // early until InitLogWriter succeeds again.
                        LogMsg.LogWriterOpen = false;
                    }
                }
            }
            finally 
            {
                Monitor.Exit(LogLock);

            }
        }
        /// <summary>
        /// FastLogIt is same as LogIt except it never rolls the log file over
        /// </summary>
        /// <param name="Msg">LogMsg to write to the log file if its verbosity allows</param>
        public static void FastLogIt(LogMsg Msg)
        {
            // Logs the log entry if the verbose bit is set in the msg
            String WriteError = null;

            // Return right away if not verbose
            if (Msg.Verbosity > LogMsg.LogVerbosity) return;
            // Same as LogIt without rollover, so but for a failed write it never closes or moves
            // the file, and it takes less time under the lock.
            if (!LogMsg.LogWriterOpen)
            {
                return;
            }

            // Add a single logging message at a time to protect against multi-processing corruption
            Monitor.Enter(LogLock);
            try
            {
                // Checked again under the lock, as another thread may have closed the log since
                if (!LogMsg.LogWriterOpen) return;
                // Set time stamp for a record of when this object was logged
                Msg.TimeStamp = DateTime.Now;
                // Init the message
                String logMsg = Msg.TimeStamp.ToString("o") + ":" + Msg.ThreadId.ToString("X8") + ":" + Msg.MsgType.ToString().PadLeft(12) + ":" + Msg.Msg;
                // Log it
                while (true)
                {
                    try
                    {
                        LogMsg.LogWriter.WriteLine(logMsg);
                        break;
                    }
                    catch (Exception e)
                    {
                        WriteError = e.ToString();
                        break;
                    }
                }
                if (WriteError != null)
                {
                    CloseAfterFailedWrite();
                    return;
                }

                // Update the log file size
                LogFileSize += logMsg.Length;
            }
            finally
            {
                Monitor.Exit(LogLock);

            }
        }
    }
}
