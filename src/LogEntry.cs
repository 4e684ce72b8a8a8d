using System;
using System.Diagnostics;

namespace Evrinex
{
    /// <summary>Log entry class for logging with .NET, marks the entry into a method</summary>
    /// <remarks>
    ///     Logged at LogMsg.LogEntryExit plus the priority, tagged with the caller's type and
    ///     method.
    /// </remarks>
    public class LogEntry : LogMsg
    {
        /// <summary>
        /// Logs the entry into the method the constructor was called from
        /// </summary>
        public LogEntry() : this(0, "", 2)
        {
        }
        /// <summary>
        /// Logs the entry into the calling method at a given priority
        /// </summary>
        /// <param name="Priority">added to LogMsg.LogEntryExit, higher logs less often</param>
        public LogEntry(int Priority) : this(Priority, "", 2)
        {
        }
        /// <summary>
        /// Logs the entry into the calling method with a message at a given priority
        /// </summary>
        /// <param name="Priority">added to LogMsg.LogEntryExit, higher logs less often</param>
        /// <param name="Message">Message to put in log after the caller</param>
        public LogEntry(int Priority, String Message) : this(Priority, Message, 2)
        {
        }
        /// <summary>
        /// Logs the entry with the caller found Frames frames up the stack; each constructor that
        /// chains here adds one frame.
        /// </summary>
        private LogEntry(int Priority, String Message, int Frames)
        {
            this.Verbosity = LogMsg.LogEntryExit + Priority;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                this.MsgType = LogMsg.LogEntryType.MethodEntry;
                StackFrame MethodFrame = new StackFrame(Frames, true);
                System.Reflection.MethodBase Method = MethodFrame.GetMethod();
                this.Msg = Method.ReflectedType + "." + Method.Name + " Entry " + Message;
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
    }
}
