using System;
using System.Diagnostics;

namespace Evrinex
{
    /// <summary>Log exit class for logging with .NET, marks the exit from a method</summary>
    /// <remarks>
    ///     Logged at LogMsg.LogEntryExit plus the priority, tagged with the caller's type and
    ///     method.
    /// </remarks>
    public class LogExit : LogMsg
    {
        /// <summary>
        /// Logs the exit from the method the constructor was called from
        /// </summary>
        public LogExit() : this(0, "", 2)
        {
        }
        /// <summary>
        /// Logs the exit from the calling method with a message
        /// </summary>
        /// <param name="Message">Message to put in log after the caller</param>
        public LogExit(String Message) : this(0, Message, 2)
        {
        }
        /// <summary>
        /// Logs the exit from the calling method with a message at a given priority
        /// </summary>
        /// <param name="Priority">added to LogMsg.LogEntryExit, higher logs less often</param>
        /// <param name="Message">Message to put in log after the caller</param>
        public LogExit(int Priority, String Message) : this(Priority, Message, 2)
        {
        }
        /// <summary>
        /// Logs the exit with the caller found Frames frames up the stack; each constructor that
        /// chains here adds one frame.
        /// </summary>
        private LogExit(int Priority, String Message, int Frames)
        {
            this.Verbosity = LogMsg.LogEntryExit + Priority;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                this.MsgType = LogMsg.LogEntryType.MethodExit;
                StackFrame MethodFrame = new StackFrame(Frames, true);
                System.Reflection.MethodBase Method = MethodFrame.GetMethod();
                this.Msg = Method.ReflectedType + "." + Method.Name + " Exit " + Message;
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
    }
}
