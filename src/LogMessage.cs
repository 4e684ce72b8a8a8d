using System;
using System.Diagnostics;

namespace Evrinex
{
    /// <summary>Log message class for logging with .NET, records an event inside a method</summary>
    /// <remarks>
    ///     Logged at LogMsg.LogDefault, tagged with the caller's type and method.
    /// </remarks>
    public class LogMessage : LogMsg
    {
        /// <summary>
        /// Logs a message with the type and method the constructor was called from
        /// </summary>
        /// <param name="Message">Message to put in log after the caller</param>
        public LogMessage(String Message)
        {
            this.Verbosity = LogMsg.LogDefault;

            // Only log if the system is verbose
            if (NotToVerbose())
            {
                this.MsgType = LogMsg.LogEntryType.Event;
                StackFrame MethodFrame = new StackFrame(1, true);
                System.Reflection.MethodBase Method = MethodFrame.GetMethod();
                this.Msg = Method.ReflectedType + "." + Method.Name + " " + Message;
                TimeStamp = DateTime.Now;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                LogMsg.LogIt(this);
            }
        }
    }
}
