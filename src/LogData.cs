using System;
using System.Diagnostics;

namespace Evrinex
{
    /// <summary>Log data class for logging with .NET, prints a buffer to the log as hex</summary>
    /// <remarks>
    ///     The log entries created by assembly Evrinex.LogData.cs are read by the 
    ///     EvrinexLogView program written for reading and printing LogMsg formatted log files. It
    ///     is a good idea to do example logging calls in new projects and then run them through
    ///     EvrinexLogView to make sure everything works and is as expected. There are new options
    ///     in EvrinexLogView making it a lot easier to work with the log files.
    /// </remarks>
    public class LogData : LogMsg
    {
        /// <summary>Fills in spaces in log file so buffer prints to columns</summary>
        private const string Filler = "                                                  ";
        /// <summary>
        /// Logs the location the contructor was called from
        /// </summary>
        public LogData()
        {
            //Boost the default verbosity
            this.Verbosity = LogMsg.LogDefault;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                // This is a data buffer
                this.MsgType = LogMsg.LogEntryType.Data;
                //Get the method entry point and class using classes from 
                // System.Diagnostics
                StackFrame MethodFrame = new StackFrame(1, true); 
                // Frame 1 is the method that constructed this LogData, so the entry is tagged with
                // the caller's type and method rather than this constructor.
                System.Reflection.MethodBase Method = MethodFrame.GetMethod(); 
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry ";
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
        /// <summary>
        /// Logs Formated buffer with message and caller information from a buffer you pass
        /// </summary>
        /// <param name="Message">Message to put in log, typically description of buffer</param>
        /// <param name="Buffer">Byte array of data for making a hex dump output</param>
        public LogData(String Message, byte[] Buffer)
        {
            //Boost the default verbosity
            this.Verbosity = LogMsg.LogDefault;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                // This is a data buffer
                this.MsgType = LogMsg.LogEntryType.Data;
                StackFrame MethodFrame = new StackFrame(1, true); 
                System.Reflection.MethodBase Method = MethodFrame.GetMethod(); 
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry " + Message;
                int i;
                // Write buffer data to the log
                for (i = 0; i < Buffer.Length; i++)
                {
                    // Every 16 bytes starts a row with the offset in 4 hex digits, e.g. byte 16
                    // gives "0010 : ".
                    if (i % 16 == 0)
                    {
                        Msg = Msg + i.ToString("x4") + " : ";
                    }
                    Msg = Msg + " " + Buffer[i].ToString("X2");
                    // After the 16th byte of a row, the next row starts on a new line indented by
                    // Filler so the hex columns line up under the first row in the log.
                    if (i % 16 == 15)
                    {
                        // Pad the entries to keep everything right displayable
                        Msg += "\r\n" + Filler;
                    }
                }
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
        /// <summary>
        /// Logs Formated buffer with message and caller information from a buffer you pass
        /// Log level set by passed in priority
        /// </summary>
        /// <param name="Priority">log priority sets default to low for 4</param>
        /// <param name="Message">Message to put in log, typically description of buffer</param>
        /// <param name="Buffer">Byte array of data for making a hex dump output</param>
        /// <param name="Count">Number of elements to log from Buffer</param>
        public LogData(int Priority, String Message, byte[] Buffer, int Count)
        {
            // Set boost the verbosity
            this.Verbosity = LogMsg.LogDefault + Priority;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                // This is a data buffer
                this.MsgType = LogMsg.LogEntryType.Data;
                StackFrame MethodFrame = new StackFrame(1, true); 
                System.Reflection.MethodBase Method = MethodFrame.GetMethod(); 
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry " + Message;
                int i;
                // Write buffer data to the log
                for (i = 0; i < Count; i++)
                {
                    // Count is not checked against Buffer.Length, so a larger Count throws
                    // IndexOutOfRangeException from the constructor; this form prints one flat
                    // line without offsets.
                    Msg = Msg + " " + Buffer[i].ToString("X2");
                }
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
        /// <summary>
        /// Logs Formated buffer with message and caller information from a buffer you pass
        /// Log level set by passed in priority
        /// </summary>
        /// <param name="Priority">log priority sets default to low for 4</param>
        /// <param name="Message">Message to put in log, typically description of buffer</param>
        /// <param name="Buffer">Byte array of data for making a hex dump output</param>
        public LogData(int Priority, String Message, byte[] Buffer)
        {
            // Set boost the verbosity
            this.Verbosity = LogMsg.LogDefault + Priority;
            // Only log if the system is verbose
            if (NotToVerbose())
            {
                // This is a data buffer
                this.MsgType = LogMsg.LogEntryType.Data;
                StackFrame MethodFrame = new StackFrame(1, true); 
                System.Reflection.MethodBase Method = MethodFrame.GetMethod(); 
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry " + Message;
                int i;
                // Write buffer data to the log
                for (i = 0; i < Buffer.Length; i++)
                {
                    if (i % 16 == 0)
                    {
                        Msg = Msg + i.ToString("x4") + " : ";
                    }
                    Msg = Msg + " " + Buffer[i].ToString("X2");
                    if (i % 16 == 15)
                    {
                        // Pad the entries to keep everything right displayable
                        Msg += "\r\n" + Filler;
                    }
                }
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }

        /// <summary>
        /// Logs Formated buffer with message and caller information from a buffer you pass
        /// The difference between this and logdata is that you tell it how much of the buffer 
        /// you want to log
        /// </summary>
        /// <param name="Message">Message to put in log, typically description of buffer</param>
        /// <param name="Buffer">Byte array of data for making a hex dump output</param>
        /// <param name="Count">Number of elements to log from Buffer</param>
        public LogData(String Message, byte[] Buffer, int Count)
        {
            //Boost the default verbosity
            this.Verbosity = LogMsg.LogDefault;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                // This is a data buffer
                this.MsgType = LogMsg.LogEntryType.Data;
                StackFrame MethodFrame = new StackFrame(1, true); 
                System.Reflection.MethodBase Method = MethodFrame.GetMethod(); 
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry " + Message;
                int i;
                // Write buffer data to the log
                for (i = 0; i < Count; i++)
                {
                    Msg = Msg + " " + Buffer[i].ToString("X2");
                }
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
    }
}
