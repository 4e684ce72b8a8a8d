/*
 * Exercises the static LogMsg logger through its message types. Entries above the set verbosity
 * are dropped, each kind of line carries a fixed label and the calling method's full name, and
 * data is dumped in hex, 16 bytes to a line. A file that grows past the size limit is moved to a
 * backup and a new one is started. A second test checks that a write failing on a full disk, or a
 * rollover that cannot move the file, ends logging without hanging. Both tests reset verbosity,
 * size limit and writer in finally, because the logger's settings outlive each test.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Evrinex.Tests
{
    /// <summary>LogMsg is static: tests that log run alone, after the others.</summary>
    [CollectionDefinition("Log file", DisableParallelization = true)]
    public class LogFileCollection
    {
    }

    [Collection("Log file")]
    public class LogTests
    {
        static string ReadLog(string FileName)
        {
            // FileShare.ReadWrite lets the test read the log while the logger still holds it open
            // for writing.
            using (var Stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var Reader = new StreamReader(Stream))
            {
                return Reader.ReadToEnd();
            }
        }

        /// <summary>The log in the folder, found by its ending: the backup ends in "bak.log"</summary>
        static string FindLog(string Folder, bool Backup)
        {
            // Single throws unless exactly one file matches, so the test also fails if an
            // unexpected backup, or a second log, is present.
            return Directory.GetFiles(Folder, "*.log").Single(Name => Name.EndsWith("bak.log") == Backup);
        }

        [Fact]
        public void LogsCallersAboveTheLevelAndRollsOver()
        {
            string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Folder);
            LogMsg.SetLogFilePath(Folder);
            // At this level, plain LogEntry, LogExit, LogMessage and LogData are written but
            // LogEntry at level 1 is not, as the asserts below check.
            LogMsg.SetLogVerbosity(LogMsg.LogEntryExit);
            try
            {
                // Constructing each message object writes its line at once; no further call is
                // made.
                new LogEntry();
                new LogEntry(1, "too verbose");
                new LogExit(-1, "leaving");
                new LogMessage("hello");
                new LogData("buffer ", new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 0xAB });
                string Log = ReadLog(FindLog(Folder, false));
                string Caller = "Evrinex.Tests.LogTests.LogsCallersAboveTheLevelAndRollsOver";
                // Carriage returns are stripped so the check holds whatever line ending the writer
                // uses; an entry with no text ends right after " Entry ".
                Assert.Contains(" MethodEntry:" + Caller + " Entry \n", Log.Replace("\r", ""));
                Assert.Contains("  MethodExit:" + Caller + " Exit leaving", Log);
                Assert.Contains("       Event:" + Caller + " hello", Log);
                Assert.Contains("        Data:" + Caller + " Entry buffer 0000 :  00 01", Log);
                // The 17th byte wraps onto a second dump line, indented 50 spaces and numbered
                // 0010, which is hex for offset 16.
                Assert.Contains(" 0F\r\n" + new string(' ', 50) + "0010 :  AB", Log);
                Assert.DoesNotContain("too verbose", Log);

                // A limit just above the current length lets the five filler lines push the file
                // over it. The old content, with "hello", moves to the backup, and the new log
                // opens with a " Starting" line.
                LogMsg.SetMaxLogFileSize(Log.Length + 100);
                for (int i = 0; i < 5; i++)
                {
                    new LogMessage("filler " + i);
                }
                Assert.Contains("hello", ReadLog(FindLog(Folder, true)));
                string Rolled = ReadLog(FindLog(Folder, false));
                Assert.Contains(" Starting", Rolled);
                Assert.DoesNotContain("hello", Rolled);
            }
            finally
            {
                // Logging is switched off and the limit set back to 1048576 bytes before closing,
                // so tests that follow start from these settings.
                LogMsg.SetLogVerbosity(LogMsg.NoLogging);
                LogMsg.SetMaxLogFileSize(1048576);
                LogMsg.CloseLogWriter();
            }
        }

        [Fact]
        public void AFailedWriteOrRolloverClosesTheLog()
        {
            string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            string Full = Folder + "full" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Full);
            // A disk of one page, filled; and a folder that holds the name of Moved.log's backup.
            Process.Start("mount", "-t tmpfs -o size=4k tmpfs " + Full).WaitForExit();
            File.WriteAllBytes(Full + "filler", new byte[4096]);
            Directory.CreateDirectory(Folder + "Movedbak.log");
            LogMsg.SetLogFilePath(Full);
            LogMsg.SetLogVerbosity(LogMsg.LogEntryExit);
            try
            {
                Assert.True(LogMsg.InitLogWriter("Full"));
                // Each logging call runs on a task with a timeout, so a hang in the failing write
                // shows as a failed assertion rather than a stuck test run.
                Assert.True(Task.Run(() => new LogMessage("lost")).Wait(5000));
                // The writer is opened again for the second failing path, the one through
                // FastLogIt.
                Assert.True(LogMsg.InitLogWriter("Full"));
                Assert.True(Task.Run(() => LogMsg.FastLogIt(new LogMsg("lost"))).Wait(5000));

                LogMsg.SetLogFilePath(Folder);
                Assert.True(LogMsg.InitLogWriter("Moved"));
                // With a 10-byte limit the first message is enough to trigger a rollover. The move
                // is blocked, so logging closes and the second message never reaches Moved.log.
                LogMsg.SetMaxLogFileSize(10);
                new LogMessage("before the rollover");
                new LogMessage("after the rollover");
                Assert.Contains("before the rollover", ReadLog(Folder + "Moved.log"));
                Assert.DoesNotContain("after the rollover", ReadLog(Folder + "Moved.log"));
            }
            finally
            {
                LogMsg.SetLogVerbosity(LogMsg.NoLogging);
                LogMsg.SetMaxLogFileSize(1048576);
                LogMsg.CloseLogWriter();
                // The -l option detaches the file system even if it is still in use.
                Process.Start("umount", "-l " + Full).WaitForExit();
            }
        }
    }
}
