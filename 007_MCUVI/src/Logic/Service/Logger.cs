/*
 * Collects log messages from any thread into four in-memory queues (error, lifetime, long-term,
 * short-term). One background thread drains them into append-mode files under a Log folder, with
 * new files each year, month and day. Callers use the Instance singleton, call Open() so the
 * thread starts writing, and call Close(true) at shutdown so the thread drains its queues before
 * the streams are disposed. Timers add a ping every minute and changed speed and elevation
 * readings, and a day change closes and reopens the files. The Log folder, with copies of the
 * log4net files and option data, can be zipped, encrypted and written to a temporary file or a
 * target directory, after optionally pulling logs from a remote or local device.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Service
{
    public class Logger : IDisposable
    {
        /// <summary>
        /// Log compares each message with this text, so that runs of consecutive pings are
        /// compressed into counters instead of full lines.
        /// </summary>
        private static string PING = "ping";
        /// <summary>
        /// Log fills these queues on caller threads and ActualLoggingTask empties them. Enqueue and
        /// Dequeue happen inside lock(this). The unlocked Count checks in the drain loops are
        /// checked again inside the lock before dequeuing.
        /// </summary>
        private Queue<string> MyLogEntriesError = new Queue<string>();
        private Queue<string> MyLogEntriesLifeTime = new Queue<string>();
        private Queue<string> MyLogEntriesLongTerm = new Queue<string>();
        private Queue<string> MyLogEntriesShorTerm = new Queue<string>();
        private const string MyLogFileNameError = "Error.log";
        private const string MyLogFileNameLifeTime = "Life.log";
        private const string MyLogFileNameLongTerm = "LongTerm.log";
        private const string MyLogFileNameShortTerm = "ShortTerm.log";
        /// <summary>
        /// Set in the constructor to a "Log" folder under the user data folder. All four
        /// subfolders, the dated files and the extra files added before zipping live under it.
        /// </summary>
        internal string MainFolderPath = "";
        private const string MyLogSubFolderError = "Error";
        private const string MyLogSubFolderLifeTime = "Life";
        private const string MyLogSubFolderLongTerm = "LongTerm";
        internal const string MyLogSubFolderShortTerm = "ShortTerm";
        /// <summary>
        /// These patterns become file name prefixes in MyOpen, so a new year, month or day starts a
        /// new Life, LongTerm or ShortTerm file.
        /// </summary>
        private string FolderNameDateFormatLifeTime = "yyyy";
        private string FolderNameDateFormatLongTerm = "yyyyMM";
        private string FolderNameDateFormatShortTerm = "yyyyMMdd";
        /// <summary>
        /// MyOpen opens these four streams together and Close disposes them together. A null
        /// MyStreamLifeTime is the test MyLog, MyOpen and Close use for "closed".
        /// </summary>
        private Stream pMyStreamError = null;
        private Stream pMyStreamLifeTime = null;
        private Stream MyStreamLongTerm = null;
        private Stream MyStreamShortTerm = null;
        /// <summary>
        /// Set only by Close(true). After that, Log drops entries, MyOpen returns at once and the
        /// logging thread leaves its main loop for a final drain.
        /// </summary>
        private bool CloseForGood;
        /// <summary>
        /// Counts pings since the last non-ping entry. Log uses it to choose between a full
        /// timestamped ping line and a bare counter.
        /// </summary>
        private int PingCount;
        /// <summary>
        /// True between Open and Close. The logging thread writes only while it is true, so entries
        /// logged before the first Open wait in the queues.
        /// </summary>
        internal bool IsLogging = false;
        /// <summary>
        /// Cleared by PrepareLogsToCopy and set again only when CreateZipFile finishes an archive
        /// with intern true.
        /// </summary>
        internal bool TempLogFileReady = false;
        private Thread MyLoggingTask = null;
        private Timer MyPingTimer = null;
        private Timer MySpeedElevationTimer = null;
        private StringBuilder sbShort = new StringBuilder();
        private StringBuilder sbLong = new StringBuilder();
        private StringBuilder sbLife = new StringBuilder();
        private StringBuilder sbError = new StringBuilder();
        /// <summary>
        /// Shared buffer for the log file downloaded from a remote device in StartCopyToUSB.
        /// SaveLogData writes its whole content to disk.
        /// </summary>
        private static List<byte> MyData = new List<byte>();
        private static string password = "<LOG_ARCHIVE_PASSWORD>";
        /// <summary>
        /// Last values written by WriteSpeedAndElevation. A new entry is written only when the
        /// current reading differs from these.
        /// </summary>
        private ElevationValue LastLoggedElevation = new ElevationValue(0);
        private SpeedValue LastLoggedSpeedValue = new SpeedValue(0, SpeedValue.UnitType.kmh);
        private object LockSync = new object();
        /// <summary>
        /// Full paths of the open files. They are empty strings while closed, so LogFilePath
        /// returns "" then.
        /// </summary>
        private string MyFullLogFileNameError = "";
        private string MyFullLogFileNameLifeTime = "";
        private string MyFullLogFileNameLongTerm = "";
        private string MyFullLogFileNameShortTerm = "";
        /// <summary>
        /// Maximum number of files kept in the ShortTerm folder. MyOpen deletes the oldest beyond
        /// this; the LongTerm limit is a fixed 36.
        /// </summary>
        private int CountShortTermLogs = 30;
        /// <summary>
        /// Re-entry guard for MyOpen. A second caller sleeps in 100 ms steps until the first one
        /// clears it.
        /// </summary>
        private bool inOpen = false;
        private static Logger MyInstance = null;
        private static object LockGetInstance = new object();

        /// <summary>
        /// Releases whichever of the four streams are open and ignores any error. Stopping the
        /// logging thread is done by Close(true), not here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (MyStreamError != null)
                    MyStreamError.Dispose();
                if (MyStreamLifeTime != null)
                    MyStreamLifeTime.Dispose();
                if (MyStreamLongTerm != null)
                    MyStreamLongTerm.Dispose();
                if (MyStreamShortTerm != null)
                    MyStreamShortTerm.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raised from StartCopyToUSB's background task. It carries whether the remote download
        /// succeeded, that file name, whether the local archive succeeded, and its path or an error
        /// code.
        /// </summary>
        public event EventHandler<EventArgsCopyLog> CopyLogsDone;

        /// <summary>
        /// Reports remote download progress as a percentage from 0 to 100.
        /// </summary>
        public event EventHandler<EventArgsProgress> CopyLogsProgress;

        /// <summary>
        /// Maps a level to its base file name. ShortTerm and every level other than ErrorLog,
        /// LifeTime and LongTerm map to ShortTerm.log. MyOpen adds the date prefix.
        /// </summary>
        public string LogFileName(LogLevel level)
        {
            if (level == LogLevel.ErrorLog)
                return "Error.log";
            if (level == LogLevel.LifeTime)
                return "Life.log";
            return level == LogLevel.LongTerm ? "LongTerm.log" : "ShortTerm.log";
        }

        /// <summary>
        /// Reached only through Instance. Creates the folders, ignoring errors, so a later MyOpen
        /// can fail and leave the streams null. It then subscribes to day-change and MSR events and
        /// starts the logging thread and both timers. Nothing is written until Open sets IsLogging.
        /// </summary>
        private Logger()
        {
            MidnightWatcher.DayChanged += new EventHandler<EventArgs>(this.MidnightWatcher_DayChanged);
            this.MainFolderPath = Path.Combine(new string[2]
            {
        CommonFunctions.GetBasicUserDataFolderPath,
        "Log"
            });
            try
            {
                if (!Directory.Exists(this.MainFolderPath))
                    Directory.CreateDirectory(this.MainFolderPath);
                string errorFolder = Path.Combine(this.MainFolderPath, "Error");
                string lifeFolder = Path.Combine(this.MainFolderPath, "Life");
                string longTermFolder = Path.Combine(this.MainFolderPath, "LongTerm");
                string shortTermFolder = Path.Combine(this.MainFolderPath, "ShortTerm");
                if (!Directory.Exists(errorFolder))
                    Directory.CreateDirectory(errorFolder);
                if (!Directory.Exists(lifeFolder))
                    Directory.CreateDirectory(lifeFolder);
                if (!Directory.Exists(longTermFolder))
                    Directory.CreateDirectory(longTermFolder);
                if (!Directory.Exists(shortTermFolder))
                    Directory.CreateDirectory(shortTermFolder);
            }
            catch (Exception)
            {
            }
            // Subscribing to both events lets the ConnectionChanged handler follow whichever MSR
            // instance is active.
            MSRInterface.ActiveInstanceChanged += new EventHandler<MSRInterface.EventArgsInstanceChanged>(this.MSRInterface_ActiveInstanceChanged);
            MSRInterface.InstanceCreated += new EventHandler(this.MSRInterface_InstanceCreated);
            this.MyLoggingTask = new Thread(new ThreadStart(this.ActualLoggingTask));
            // The drain thread runs at BelowNormal priority, so threads at normal priority are
            // scheduled ahead of the file writing.
            this.MyLoggingTask.Priority = ThreadPriority.BelowNormal;
            this.MyLoggingTask.Start();
            this.MyPingTimer = new Timer(new TimerCallback(this.LogPingEntry));
            // First ping after 60 s, then every 60 s.
            this.MyPingTimer.Change(60000, 60000);
            this.MySpeedElevationTimer = new Timer(new TimerCallback(this.WriteSpeedAndElevation));
            // First speed and elevation check after 20 s, then every 5 s.
            this.MySpeedElevationTimer.Change(20000, 5000);
        }

        private void MSRInterface_InstanceCreated(object sender, EventArgs e)
        {
            // Passes the current instance as both old and new. The handler is removed and then
            // added, so a handler already attached once is not attached a second time.
            this.MSRInterface_ActiveInstanceChanged((object)null, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
        }

        /// <summary>
        /// Moves the ConnectionChanged subscription from the old instance to the new one, then
        /// calls the handler directly so the builders are reset on every switch. NewInstance must
        /// not be null.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
                e.OldInstance.ConnectionChanged -= new EventHandler<ConnectionChangedEventArgs>(this.NewInstance_ConnectionChanged);
            e.NewInstance.ConnectionChanged += new EventHandler<ConnectionChangedEventArgs>(this.NewInstance_ConnectionChanged);
            this.NewInstance_ConnectionChanged((object)this, (ConnectionChangedEventArgs)null);
        }

        private void NewInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // Throws away device log text gathered in the builders whenever the connection
            // changes. The event argument is not read, so passing null is fine.
            this.sbShort = new StringBuilder();
            this.sbLong = new StringBuilder();
            this.sbLife = new StringBuilder();
            this.sbError = new StringBuilder();
        }

        /// <summary>
        /// Timer callback; it does nothing when no MSR instance exists or the instance is an
        /// MSRMini. Each value is compared in its own current unit, and after logging the value and
        /// unit are copied so the next tick compares against them. For example, speed staying at
        /// 12.5 writes nothing, and a change to 13 writes one line. Exceptions are swallowed so the
        /// timer keeps firing.
        /// </summary>
        private void WriteSpeedAndElevation(object o)
        {
            try
            {
                if (!MSRInterface.IsInstanceCreated || MSRInterface.GetInstance is MSRMini)
                    return;
                if (MSRInterface.GetInstance.ActualSpeed.GetValueForCurrentUnit() != this.LastLoggedSpeedValue.GetValueForCurrentUnit())
                {
                    this.Log(Logger.LogLevel.ShortTerm, "Actual Speed: " + MSRInterface.GetInstance.ActualSpeed.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h, sensor: " + MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");
                    this.LastLoggedSpeedValue.SetValue(MSRInterface.GetInstance.ActualSpeed.Value);
                    this.LastLoggedSpeedValue.Unit = MSRInterface.GetInstance.ActualSpeed.Unit;
                }
                // This return skips only the elevation step; speed has already been handled above.
                if (MSRInterface.GetInstance.ActualElevationGrade.GetValueForCurrentUnit() == this.LastLoggedElevation.GetValueForCurrentUnit())
                    return;
                this.Log(Logger.LogLevel.ShortTerm, "Actual Elevation: " + MSRInterface.GetInstance.ActualElevationGrade.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");
                this.LastLoggedElevation.Value = MSRInterface.GetInstance.ActualElevationGrade.Value;
                this.LastLoggedElevation.ElevationUnit = MSRInterface.GetInstance.ActualElevationGrade.ElevationUnit;
            }
            catch (Exception)
            {
            }
        }

        private void LogPingEntry(object o)
        {
            this.Log(Logger.LogLevel.ShortTerm, Logger.PING);
        }

        /// <summary>
        /// Runs only while logging. Close(false) keeps the thread alive, and Open makes MyOpen
        /// build names with the new date, so short-term output moves to a new daily file.
        /// </summary>
        private void MidnightWatcher_DayChanged(object sender, EventArgs e)
        {
            if (!this.IsLogging)
                return;
            this.Close(false);
            this.Open();
        }

        /// <summary>
        /// Wraps the backing field. Its null state is the "closed" marker used throughout.
        /// </summary>
        private Stream MyStreamLifeTime
        {
            get
            {
                return this.pMyStreamLifeTime;
            }
            set
            {
                this.pMyStreamLifeTime = value;
            }
        }

        private Stream MyStreamError
        {
            get
            {
                return this.pMyStreamError;
            }
            set
            {
                this.pMyStreamError = value;
            }
        }

        /// <summary>
        /// Under lock(this), this stops writing. With closeForGood it waits for the logging thread
        /// to finish; Monitor.Wait releases the lock in 100 ms slices, so the thread can still take
        /// lock(this) during its final drain. It then disposes the streams and clears the paths. It
        /// returns early after a previous Close(true) or when the streams were never opened.
        /// </summary>
        public void Close(bool closeForGood = true)
        {
            lock (this)
            {
                this.IsLogging = false;
                if (this.CloseForGood)
                    return;
                this.CloseForGood = closeForGood;
                if (closeForGood)
                {
                    while (this.MyLoggingTask != null && this.MyLoggingTask.IsAlive)
                        Monitor.Wait((object)this, 100);
                }
                if (this.MyStreamLifeTime == null)
                    return;
                try
                {
                    this.MyStreamError.Dispose();
                    this.MyStreamLifeTime.Dispose();
                    this.MyStreamLongTerm.Dispose();
                    this.MyStreamShortTerm.Dispose();
                }
                catch (Exception)
                {
                }
                // Clearing MyStreamLifeTime marks the logger as closed, so the next Open or MyLog
                // creates fresh streams.
                this.MyStreamError = this.MyStreamLifeTime = this.MyStreamLongTerm = null;
                this.MyStreamShortTerm = (Stream)null;
                this.MyFullLogFileNameError = this.MyFullLogFileNameLifeTime = this.MyFullLogFileNameLongTerm = this.MyFullLogFileNameShortTerm = "";
            }
        }

        /// <summary>
        /// Receives DisplayLog messages, which never reach any file.
        /// </summary>
        public event Logger.StringDelegate LogDisplayString;

        /// <summary>
        /// Same line layout as Log, without trimming or queueing; used for device log lines.
        /// callerPath is filled with the caller's source file path and cut after its last
        /// backslash, for example "C:\src\Foo.cs" becomes "Foo.cs". The result is
        /// "&lt;timestamp&gt; [Level] [Foo.cs]: message" plus a newline.
        /// </summary>
        public static string FormatLog(LogLevel level, string message, [CallerFilePath] string callerPath = "")
        {
            if (callerPath.Contains("\\"))
                callerPath = callerPath.Substring(callerPath.LastIndexOf("\\") + 1);
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level.ToString() + "] [" + callerPath + "]: " + message + Environment.NewLine;
        }

        /// <summary>
        /// Can be called from any thread and only queues entries; the file I/O happens on the
        /// logging thread. DisplayLog is raised at once on the caller's thread, and any other level
        /// is dropped after Close(true). ErrorLog goes to the error queue, LifeTime to the lifetime
        /// and long-term queues, and LongTerm or LongTermError to long-term. Every level also
        /// reaches the short-term queue.
        /// </summary>
        public void Log(LogLevel level, string message, [CallerFilePath] string callerPath = "")
        {
            if (level == Logger.LogLevel.DisplayLog)
            {
                this.LogDisplayString?.Invoke(message);
                return;
            }
            if (this.CloseForGood)
                return;
            if (callerPath.Contains("\\"))
                callerPath = callerPath.Substring(callerPath.LastIndexOf("\\") + 1);
            int lineCount = 0;
            int startIndex = message.IndexOf(Environment.NewLine);
            // Only a message with a line break after its first character, such as a stack trace,
            // gets this treatment. Two fixed source-path prefixes become ".\", and the frames of
            // the stack-trace call itself are removed in both English and German runtime wording.
            if (startIndex > 0)
            {
                message = message.Replace("C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\", ".\\").Replace("C:\\Entwicklung\\quasano\\MCU6\\WPF\\XDOP\\XDOP\\", ".\\");
                message = message.Replace("   at System.Environment.GetStackTrace(Exception e, Boolean needFileInfo)", "");
                message = message.Replace("   at System.Environment.get_StackTrace()", "");
                message = message.Replace("   bei System.Environment.GetStackTrace(Exception e, Boolean needFileInfo)", "");
                message = message.Replace("   bei System.Environment.get_StackTrace()", "");
            }
            // Walks the line breaks and cuts the text at the 7th one, keeping at most seven lines.
            // A line of zero or one characters (a gap under 4 with a two-character newline) is
            // deleted together with the break before it. For example, "a\r\n\r\nb" has breaks at 1
            // and 3, a gap of 2, and becomes "a\r\nb".
            int nextStart = message.IndexOf(Environment.NewLine);
            while (nextStart >= 0)
            {
                ++lineCount;
                if (lineCount == 7)
                {
                    message = message.Substring(0, nextStart);
                    break;
                }
                int nextLineBreak = message.IndexOf(Environment.NewLine, nextStart + 1);
                if (nextLineBreak > 0 && nextLineBreak - nextStart < 4)
                {
                    message = message.Remove(nextStart, nextLineBreak - nextStart);
                    nextLineBreak = nextStart < message.Length ? message.IndexOf(Environment.NewLine, nextStart + 1) : -1;
                }
                nextStart = nextLineBreak;
            }
            // msg is built once and reused for the lifetime, long-term and short-term queues. The
            // error queue gets a shorter "yyyy-MM-dd HH:mm:ss message" form with no level or
            // caller.
            string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level.ToString() + "] [" + callerPath + "]: " + message + Environment.NewLine;
            if (level == Logger.LogLevel.ErrorLog)
            {
                lock (this)
                    this.MyLogEntriesError.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            else if (level == Logger.LogLevel.LifeTime)
            {
                lock (this)
                    this.MyLogEntriesLifeTime.Enqueue(msg);
            }
            // LifeTime entries are copied into the long-term file too. LongTermError lands only in
            // the long-term and short-term files.
            if (level == Logger.LogLevel.LongTerm || level == Logger.LogLevel.LongTermError || level == Logger.LogLevel.LifeTime)
            {
                lock (this)
                    this.MyLogEntriesLongTerm.Enqueue(msg);
            }
            lock (this)
            {
                // Compresses pings. The first ping after other output is a full line and sets the
                // count to 1. Later pings append " 1", " 2" … " 29" to that line, and the 30th
                // starts a new timestamped line ending in " 30". So an idle hour shows as about
                // two lines.
                if (message == Logger.PING && this.PingCount > 0)
                {
                    if (this.PingCount % 30 == 0)
                        this.MyLogEntriesShorTerm.Enqueue("\r\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + (object)level + "] [" + callerPath + "]: " + message + " " + (object)this.PingCount);
                    else
                        this.MyLogEntriesShorTerm.Enqueue(" " + (object)this.PingCount);
                    ++this.PingCount;
                }
                else if (message == Logger.PING)
                {
                    ++this.PingCount;
                    this.MyLogEntriesShorTerm.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + (object)level + "] [" + callerPath + "]: " + message);
                }
                else
                {
                    // The first normal entry after pings starts on a new line and resets the
                    // counter.
                    this.MyLogEntriesShorTerm.Enqueue((this.PingCount > 0 ? Environment.NewLine : "") + msg);
                    this.PingCount = 0;
                }
            }
        }

        /// <summary>
        /// Returns the LifeTime or LongTerm path, or the short-term path for any other level. It
        /// returns "" while the logger is closed.
        /// </summary>
        public string LogFilePath(LogLevel level)
        {
            if (level == Logger.LogLevel.LifeTime)
                return this.MyFullLogFileNameLifeTime;
            return level == Logger.LogLevel.LongTerm ? this.MyFullLogFileNameLongTerm : this.MyFullLogFileNameShortTerm;
        }

        /// <summary>
        /// Lies in the parent of the Log folder, outside MainFolderPath, so AddFilesTo never packs
        /// the archive into itself.
        /// </summary>
        public string TempLogFileLocation
        {
            get
            {
                return Path.Combine(new DirectoryInfo(this.MainFolderPath).Parent.FullName, "tempLogs.log");
            }
        }

        /// <summary>
        /// Returns at once while a background task rebuilds the temporary archive. Callers check
        /// TempLogFileReady, which CreateZipFile sets only at its end, after its 5 s pause.
        /// </summary>
        public void PrepareLogsToCopy()
        {
            this.TempLogFileReady = false;
            Task.Run((Action)(() =>
           {
               if (File.Exists(TempLogFileLocation))
                   File.Delete(TempLogFileLocation);
               CreateZipFile(TempLogFileLocation, true, "", "", "", "");
           }));
        }

        /// <summary>
        /// Writes the downloaded remote bytes to
        /// "&lt;yyyy-MM-dd_HH-mm&gt;_&lt;serial&gt;_remote_LogFile.log", with '.' and ',' in the
        /// serial replaced by '_', and returns that path. It returns "4" when the Log folder is
        /// missing and "2" on failure; StartCopyToUSB passes either code on as the file name.
        /// </summary>
        public string SaveLogData(DirectoryInfo ifo)
        {
            if (!Directory.Exists(this.MainFolderPath))
                return "4";
            try
            {
                string serialNumber = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
                serialNumber = serialNumber.Replace(".", "_").Replace(",", "_");
                DateTime now = DateTime.Now;
                string fileLocation = Path.Combine(ifo.FullName, now.ToString("yyyy-MM-dd_HH-mm") + "_" + serialNumber + "_remote_LogFile.log");
                File.WriteAllBytes(fileLocation, MyData.ToArray());
                return fileLocation;
            }
            catch (Exception)
            {
                return "2";
            }
        }

        public static string GetLogFileName(string name)
        {
            // Searches the default log4net repository for a FileAppender with that name. It
            // returns that appender's current file path, or an empty string if there is none.
            FileAppender fileAppender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault<FileAppender>(fa => fa.Name == name);
            if (fileAppender == null)
                return string.Empty;
            return fileAppender.File;
        }

        public static byte[] ReadAllLog4NetBytes(string path)
        {
            // FileShare.ReadWrite allows reading a file that log4net still holds open for writing.
            // The loop is needed because Read may return fewer bytes than asked. It throws for
            // files over int.MaxValue bytes or if the file ends early.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int offset = 0;
                long length = fileStream.Length;
                if (length > (long)int.MaxValue)
                    throw new IOException("File too long");
                int count = (int)length;
                byte[] buffer = new byte[count];
                while (count > 0)
                {
                    int bytesRead = fileStream.Read(buffer, offset, count);
                    if (bytesRead == 0)
                        throw new InvalidOperationException("End of file reached before expected");
                    offset += bytesRead;
                    count -= bytesRead;
                }
                return buffer;
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion on the calling thread. Close(false) releases
        /// the file handles so the files can be zipped; the thread keeps running and entries pile
        /// up in the queues until Open at the end. Extra files are written into MainFolderPath
        /// first, so they are zipped along with the logs.
        /// </summary>
        public async Task CreateZipFile(string location, bool intern, string shortTerm, string longTerm, string lifeTime, string error)
        {
            if (File.Exists(location))
                File.Delete(location);
            this.Close(false);
            // Copies the log4net rolling file and its ".1" and ".2" backups as MCU5Log*.txt files;
            // copy errors are ignored.
            string logFileName = Logger.GetLogFileName("RollingFileAppender");
            if (logFileName != "")
            {
                try
                {
                    string path = logFileName;
                    if (File.Exists(path))
                        File.WriteAllBytes(Path.Combine(this.MainFolderPath, "MCU5Log.txt"), Logger.ReadAllLog4NetBytes(path));
                    if (File.Exists(path + ".1"))
                        File.WriteAllBytes(Path.Combine(this.MainFolderPath, "MCU5Log1.txt"), Logger.ReadAllLog4NetBytes(path + ".1"));
                    if (File.Exists(path + ".2"))
                        File.WriteAllBytes(Path.Combine(this.MainFolderPath, "MCU5Log2.txt"), Logger.ReadAllLog4NetBytes(path + ".2"));
                }
                catch (Exception)
                {
                }
            }
            // Device log text from StartCopyToUSB, written only when the short-term text is not
            // empty. The file names start with the serial number plus "_LT_".
            if (shortTerm != null && shortTerm != "")
            {
                try
                {
                    string filePrefix = (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_LT_").Replace(".", "_").Replace(",", "_");
                    string shortFileName = filePrefix + "short.txt";
                    File.WriteAllText(Path.Combine(this.MainFolderPath, shortFileName), shortTerm);
                    string longFileName = filePrefix + "long.txt";
                    File.WriteAllText(Path.Combine(this.MainFolderPath, longFileName), longTerm);
                    string lifeFileName = filePrefix + "life.txt";
                    File.WriteAllText(Path.Combine(this.MainFolderPath, lifeFileName), lifeTime);
                    string errorFileName = filePrefix + "error.txt";
                    File.WriteAllText(Path.Combine(this.MainFolderPath, errorFileName), error);
                }
                catch (Exception)
                {
                }
            }
            // The options dump is written for every archive.
            File.WriteAllText(Path.Combine(this.MainFolderPath, "OptionSettings.opt"), OptionsManagement.GetInstance.GetAllOptionsForLog());
            // Calibration data is written only for a bicycle ergometer whose HBS device is online.
            if (OptionsManagement.IsBicycleErgometer && HBSInterface.Instance is HBSInterface && HBSInterface.Instance.IsOnline)
            {
                ushort branchNumber;
                byte error1;
                ushort motorVoltageAD;
                short motorCurrentAD;
                byte auxAD;
                ushort ad_Wert_20V;
                float independentOffset_m_HW_1;
                float independentOffset_b_HW_1;
                float fulcrumOffset_m;
                float fulcrumOffset_b;
                ((HBSInterface)HBSInterface.Instance).GetCalibrationData(out branchNumber, out error1, out motorVoltageAD, out motorCurrentAD, out auxAD, out ad_Wert_20V, out independentOffset_m_HW_1, out independentOffset_b_HW_1, out fulcrumOffset_m, out fulcrumOffset_b);
                File.WriteAllText(Path.Combine(this.MainFolderPath, "HBS.opt"), "HBS Info: " + branchNumber.ToString() + " - " + error1.ToString() + " - " + motorVoltageAD.ToString() + " - " + motorCurrentAD.ToString() + " - " + auxAD.ToString() + " - " + ad_Wert_20V.ToString() + ", " + independentOffset_m_HW_1.ToString("N2") + " - " + independentOffset_b_HW_1.ToString("N2") + " - " + fulcrumOffset_m.ToString("N2") + " - " + fulcrumOffset_b.ToString("N2"));
            }
            // The archive is built in memory. leaveOpen true keeps the MemoryStream usable after
            // archive.Dispose, which writes the zip directory and must happen before encryption
            // reads the stream.
            MemoryStream output = new MemoryStream();
            ZipArchive archive = new ZipArchive((Stream)output, ZipArchiveMode.Create, true);
            this.AddFilesTo(archive, this.MainFolderPath, "");
            archive.Dispose();
            Logger.FileEncrypt(output, location);
            this.Open();
            Thread.Sleep(5000);
            if (intern)
                this.TempLogFileReady = true;
        }

        /// <summary>
        /// Walks the tree recursively and names entries relative to the first dir, with '/'
        /// separators. For example, Log\ShortTerm\x.log becomes "ShortTerm/x.log".
        /// </summary>
        private void AddFilesTo(ZipArchive zipA, string dir, string zipDir)
        {
            foreach (string file in Directory.GetFiles(dir))
            {
                FileInfo fileInfo = new FileInfo(file);
                if (zipDir == "")
                    ZipFileExtensions.CreateEntryFromFile(zipA, file, fileInfo.Name);
                else
                    ZipFileExtensions.CreateEntryFromFile(zipA, file, zipDir + "/" + fileInfo.Name);
            }
            foreach (string directory in Directory.GetDirectories(dir))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                this.AddFilesTo(zipA, directory, zipDir + (zipDir == "" ? "" : "/") + directoryInfo.Name);
            }
        }

        /// <summary>
        /// Returns 32 random bytes. The buffer is refilled 10 times and only the last fill is kept.
        /// </summary>
        public static byte[] GenerateRandomSalt()
        {
            byte[] data = new byte[32];
            using (RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider())
            {
                for (int index = 0; index < 10; ++index)
                    cryptoServiceProvider.GetBytes(data);
            }
            return data;
        }

        /// <summary>
        /// The output file is the 32-byte salt in clear, then the zip encrypted with AES-256 in CFB
        /// mode with PKCS7 padding. The 32-byte key and then the 16-byte IV come in that order from
        /// one PBKDF2 stream over the UTF-8 password and the salt with 50000 iterations, so
        /// decryption must read the salt first and derive in the same order. It consumes and
        /// disposes ms and returns false if the copy throws; finally closes both streams.
        /// </summary>
        public static bool FileEncrypt(MemoryStream ms, string outputFile)
        {
            byte[] salt = Logger.GenerateRandomSalt();
            FileStream fileStream = new FileStream(outputFile, FileMode.Create);
            byte[] bytes = Encoding.UTF8.GetBytes(Logger.password);
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Padding = PaddingMode.PKCS7;
            Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(bytes, salt, 50000);
            rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
            rijndaelManaged.IV = rfc2898DeriveBytes.GetBytes(rijndaelManaged.BlockSize / 8);
            rijndaelManaged.Mode = CipherMode.CFB;
            fileStream.Write(salt, 0, salt.Length);
            CryptoStream cryptoStream = new CryptoStream((Stream)fileStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
            ms.Seek(0L, SeekOrigin.Begin);
            // The data is copied in 1 MiB chunks.
            int count = 1048576;
            byte[] buffer = new byte[count];
            try
            {
                int bytesRead;
                while ((bytesRead = ms.Read(buffer, 0, buffer.Length)) > 0)
                    cryptoStream.Write(buffer, 0, bytesRead);
                ms.Close();
                ms.Dispose();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                cryptoStream.Close();
                fileStream.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns false when the remote device is offline. Otherwise it starts a background task
        /// and returns true at once; the real outcome arrives through CopyLogsDone, with error code
        /// "3" (archive failed), "4" (Log folder missing) or "5" (any other exception).
        /// </summary>
        public async Task<bool> StartCopyToUSB(DirectoryInfo directory)
        {
            bool pc6done = false;
            string pc6FileName = "";
            if (MSRInterface.GetInstance is MSRRemote && !MSRInterface.GetInstance.IsOnline)
                return false;
            if (OptionsManagement.GetInstance.IsParaControl(true) && MSRInterface.GetInstance is MSRRemote && !MSRRemote.Instance.IsOnline)
                return false;
            Task.Run(async () =>
           {
               try
               {
                   if (MSRInterface.GetInstance is MSRRemote)
                   {
                       // file_PrepareFile asks the device for its log file, and File_Get is polled
                       // in 8192-byte requests. state 1 means not ready yet, polled every 300 ms;
                       // 0 means a chunk with more to follow; 3 means the last chunk. The data
                       // from each call is appended before the next call replaces it.
                       MSRRemote.Instance.file_PrepareFile(coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Logs);
                       MyData.Clear();
                       long FileLen = -1;
                       uint length = 8192;
                       byte state = 0;
                       byte[] data = new byte[1];
                       uint remainingLen = 0;
                       MSRRemote.Instance.File_Get(length, ref state, ref data, ref remainingLen);
                       while (state == 1)
                       {
                           await Task.Delay(300);
                           MSRRemote.Instance.File_Get(length, ref state, ref data, ref remainingLen);
                       }
                       while (state == 0)
                       {
                           MyData.AddRange((IEnumerable<byte>)data);
                           MSRRemote.Instance.File_Get(length, ref state, ref data, ref remainingLen);
                           // FileLen is the remaining length reported after the first chunk, and
                           // progress is 100 − remaining/FileLen·100. For example, FileLen 80000
                           // and remaining 20000 give 100 − 25 = 75.
                           if (FileLen == -1)
                               FileLen = (long)remainingLen;
                           this.CopyLogsProgress?.Invoke(this, new EventArgsProgress((byte)(100U - (byte)(remainingLen / (double)FileLen * 100.0))));
                       }
                       if (state == 3)
                       {
                           MyData.AddRange((IEnumerable<byte>)data);
                           pc6FileName = this.SaveLogData(directory);
                           pc6done = true;
                       }
                   }
                   byte isError = 0;
                   string logEntry = "";
                   // The builders are reset so only device log lines read in this run end up in
                   // the archive.
                   this.sbShort = new StringBuilder();
                   this.sbLong = new StringBuilder();
                   this.sbLife = new StringBuilder();
                   this.sbError = new StringBuilder();
                   // GetLog is polled until it returns an empty entry or code 255, with 200 ms
                   // between reads. The isError code picks both the level tag in the line and the
                   // builder that receives it. An exception ends reading after a 250 ms pause.
                   if (MSRInterface.GetInstance is MSRInterface && MSRInterface.GetInstance.IsOnline)
                   {
                       try
                       {
                           do
                           {
                               ((MSRInterface)MSRInterface.GetInstance).GetLog(out isError, out logEntry);
                               if (!(logEntry == ""))
                               {
                                   LogLevel level = isError == (byte)1 ? LogLevel.LongTerm : (isError == (byte)0 ? LogLevel.LifeTime : LogLevel.ShortTerm);
                                   string log = Logger.FormatLog(level, "MSR Log: " + logEntry);
                                   if (isError == (byte)0)
                                       this.sbError.AppendLine(log);
                                   else if (isError == (byte)1)
                                       this.sbLife.Append(log);
                                   else if (isError == (byte)2)
                                       this.sbLong.AppendLine(log);
                                   else
                                       this.sbShort.AppendLine(log);
                                   Thread.Sleep(200);
                               }
                           }
                           while (!(logEntry == "") && isError != byte.MaxValue);
                       }
                       catch (Exception)
                       {
                           Thread.Sleep(250);
                       }
                   }
                   if (Directory.Exists(this.MainFolderPath))
                   {
                       this.Close(false);
                       try
                       {
                           string serialNumber = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
                           // The local archive goes to
                           // "<yyyy-MM-dd_HH-mm>_<serial>_local_LogFile.log" in the target
                           // directory.
                           string fileLocation = Path.Combine(directory.FullName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + "_" + serialNumber.Replace(".", "_").Replace(",", "_") + "_local_LogFile.log");
                           await this.CreateZipFile(fileLocation, false, this.sbShort.ToString(), this.sbLong.ToString(), this.sbLife.ToString(), this.sbError.ToString());
                           // CreateZipFile has already reopened the streams, so this Open only
                           // sets IsLogging; MyOpen returns when streams are open.
                           this.Open();
                           this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, true, fileLocation));
                       }
                       catch (Exception ex)
                       {
                           // Logging is reopened before the failure is logged and reported, so the
                           // error entry is written.
                           this.Open();
                           this.Log(Logger.LogLevel.ShortTerm, "error copying log 3: " + ex.Message + ", " + ex.StackTrace);
                           this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, false, "3"));
                       }
                   }
                   else
                   {
                       this.Log(Logger.LogLevel.ShortTerm, "error copying log 4: ");
                       this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, false, "4"));
                   }
               }
               catch (Exception ex)
               {
                   this.Log(Logger.LogLevel.ShortTerm, "error copying log 3: " + ex.Message + ", " + ex.StackTrace);
                   this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, false, "5"));
               }
           });
            return true;
        }

        /// <summary>
        /// Closes first to release the file handle, reads all of Error/Error.log and then reopens.
        /// </summary>
        internal string GetErrorLog()
        {
            this.Close(false);
            string str = File.ReadAllText(Path.Combine(this.MainFolderPath, "Error", this.LogFileName(Logger.LogLevel.ErrorLog)));
            this.Open();
            return str;
        }

        /// <summary>
        /// Runs on the logging thread. It reopens the streams if they are closed, picks the stream
        /// for the level, then writes UTF-8 bytes and flushes per entry. On any failure all four
        /// stream fields are nulled so the next call goes through MyOpen again.
        /// </summary>
        private void MyLog(LogLevel level, string message)
        {
            try
            {
                if (this.MyStreamLifeTime == null)
                    lock (this)
                        this.MyOpen();
            }
            catch (Exception)
            {
                this.MyStreamError = this.MyStreamLifeTime = this.MyStreamLongTerm = this.MyStreamShortTerm = (Stream)null;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            // Levels other than LongTerm, LifeTime and ErrorLog are written to the short-term
            // stream.
            Stream stream = level == Logger.LogLevel.LongTerm ? this.MyStreamLongTerm : (level == Logger.LogLevel.LifeTime ? this.MyStreamLifeTime : (level == Logger.LogLevel.ErrorLog ? this.MyStreamError : this.MyStreamShortTerm));
            try
            {
                if (stream == null)
                    return;
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
            catch (Exception)
            {
                this.MyStreamError = this.MyStreamLifeTime = this.MyStreamLongTerm = this.MyStreamShortTerm = (Stream)null;
            }
        }

        /// <summary>
        /// Enables writing and opens the streams under the same lock Close uses. After Close(true)
        /// the streams stay closed, because MyOpen returns at once.
        /// </summary>
        public void Open()
        {
            lock (this)
            {
                this.IsLogging = true;
                this.MyOpen();
            }
        }

        /// <summary>
        /// Body of the logging thread. Each pass drains the queues in order: error, lifetime,
        /// long-term, short-term. Each entry is dequeued under the lock but written outside it, so
        /// Log callers never wait on file I/O. After Close(true) sets CloseForGood, one final drain
        /// writes what is left while the streams are still open, because Close(true) waits for this
        /// thread to end.
        /// </summary>
        private void ActualLoggingTask()
        {
            try
            {
                while (!this.CloseForGood)
                {
                    if (!this.IsLogging)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        bool flag = false;
                        while (this.MyLogEntriesError.Count > 0)
                        {
                            string message = (string)null;
                            lock (this)
                            {
                                if (this.MyLogEntriesError.Count > 0)
                                {
                                    message = this.MyLogEntriesError.Dequeue();
                                    flag = true;
                                }
                            }
                            if (message != null)
                                this.MyLog(Logger.LogLevel.ErrorLog, message);
                        }
                        while (this.MyLogEntriesLifeTime.Count > 0)
                        {
                            string message = (string)null;
                            lock (this)
                            {
                                if (this.MyLogEntriesLifeTime.Count > 0)
                                {
                                    message = this.MyLogEntriesLifeTime.Dequeue();
                                    flag = true;
                                }
                            }
                            if (message != null)
                                this.MyLog(Logger.LogLevel.LifeTime, message);
                        }
                        while (this.MyLogEntriesLongTerm.Count > 0)
                        {
                            string message = (string)null;
                            lock (this)
                            {
                                if (this.MyLogEntriesLongTerm.Count > 0)
                                {
                                    message = this.MyLogEntriesLongTerm.Dequeue();
                                    flag = true;
                                }
                            }
                            if (message != null)
                                this.MyLog(Logger.LogLevel.LongTerm, message);
                        }
                        while (this.MyLogEntriesShorTerm.Count > 0)
                        {
                            string message = (string)null;
                            lock (this)
                            {
                                if (this.MyLogEntriesShorTerm.Count > 0)
                                {
                                    message = this.MyLogEntriesShorTerm.Dequeue();
                                    flag = true;
                                }
                            }
                            if (message != null)
                                this.MyLog(Logger.LogLevel.ShortTerm, message);
                        }
                        // No entry was written this pass, so the thread sleeps 100 ms before
                        // polling again.
                        if (!flag)
                            Thread.Sleep(100);
                    }
                }
                // Final drain after CloseForGood, in the same queue order.
                while (this.MyLogEntriesError.Count > 0)
                {
                    string message = (string)null;
                    lock (this)
                    {
                        if (this.MyLogEntriesError.Count > 0)
                            message = this.MyLogEntriesError.Dequeue();
                    }
                    if (message != null)
                        this.MyLog(Logger.LogLevel.ErrorLog, message);
                }
                while (this.MyLogEntriesLifeTime.Count > 0)
                {
                    string message = (string)null;
                    lock (this)
                    {
                        if (this.MyLogEntriesLifeTime.Count > 0)
                            message = this.MyLogEntriesLifeTime.Dequeue();
                    }
                    if (message != null)
                        this.MyLog(Logger.LogLevel.LifeTime, message);
                }
                while (this.MyLogEntriesLongTerm.Count > 0)
                {
                    string message = (string)null;
                    lock (this)
                    {
                        if (this.MyLogEntriesLongTerm.Count > 0)
                            message = this.MyLogEntriesLongTerm.Dequeue();
                    }
                    if (message != null)
                        this.MyLog(Logger.LogLevel.LongTerm, message);
                }
                while (this.MyLogEntriesShorTerm.Count > 0)
                {
                    string message = (string)null;
                    lock (this)
                    {
                        if (this.MyLogEntriesShorTerm.Count > 0)
                            message = this.MyLogEntriesShorTerm.Dequeue();
                    }
                    if (message != null)
                        this.MyLog(Logger.LogLevel.ShortTerm, message);
                }
                this.MyLoggingTask = (Thread)null;
            }
            catch (Exception)
            {
                // The thread ends. Close(false) stops writing, while Log keeps queueing entries
                // that nothing drains.
                this.MyLoggingTask = (Thread)null;
                this.Close(false);
            }
        }

        /// <summary>
        /// Both callers hold lock(this). It does nothing after Close(true) or when the streams are
        /// already open. Otherwise it opens Error/Error.log, which has no date, and the
        /// date-prefixed Life, LongTerm and ShortTerm files in append mode, then prunes old files.
        /// </summary>
        private void MyOpen()
        {
            if (this.CloseForGood)
                return;
            while (this.inOpen)
                Thread.Sleep(100);
            if (this.MyStreamLifeTime != null)
            {
                this.inOpen = false;
            }
            else
            {
                this.inOpen = true;
                try
                {
                    this.MyFullLogFileNameError = Path.Combine(this.MainFolderPath, "Error", this.LogFileName(Logger.LogLevel.ErrorLog));
                    this.MyStreamError = (Stream)new FileStream(this.MyFullLogFileNameError, FileMode.Append, FileAccess.Write);
                    // The names follow the patterns Life/<yyyy>_Life.log,
                    // LongTerm/<yyyyMM>_LongTerm.log and ShortTerm/<yyyyMMdd>_ShortTerm.log.
                    this.MyFullLogFileNameLifeTime = Path.Combine(this.MainFolderPath, "Life", DateTime.Now.ToString(this.FolderNameDateFormatLifeTime) + "_" + this.LogFileName(Logger.LogLevel.LifeTime));
                    this.MyStreamLifeTime = (Stream)new FileStream(this.MyFullLogFileNameLifeTime, FileMode.Append, FileAccess.Write);
                    this.MyFullLogFileNameLongTerm = Path.Combine(this.MainFolderPath, "LongTerm", DateTime.Now.ToString(this.FolderNameDateFormatLongTerm) + "_" + this.LogFileName(Logger.LogLevel.LongTerm));
                    this.MyStreamLongTerm = (Stream)new FileStream(this.MyFullLogFileNameLongTerm, FileMode.Append, FileAccess.Write);
                    this.MyFullLogFileNameShortTerm = Path.Combine(this.MainFolderPath, "ShortTerm", DateTime.Now.ToString(this.FolderNameDateFormatShortTerm) + "_" + this.LogFileName(Logger.LogLevel.ShortTerm));
                    this.MyStreamShortTerm = (Stream)new FileStream(this.MyFullLogFileNameShortTerm, FileMode.Append, FileAccess.Write);
                    FileInfo fileInfo1 = new FileInfo(this.MyFullLogFileNameShortTerm);
                    FileInfo fileInfo2 = new FileInfo(this.MyFullLogFileNameLongTerm);
                    // Above 30 files, the oldest by creation time are deleted, skipping the
                    // current file, until 30 remain. For example, 33 files lose their three
                    // oldest.
                    int length1 = ((IEnumerable<FileInfo>)fileInfo1.Directory.GetFiles()).Count<FileInfo>();
                    if (length1 > this.CountShortTermLogs)
                    {
                        foreach (FileInfo shortTermFile in ((IEnumerable<FileInfo>)((IEnumerable<FileInfo>)new FileInfo(this.MyFullLogFileNameShortTerm).Directory.GetFiles()).OrderBy<FileInfo, DateTime>((Func<FileInfo, DateTime>)(p => p.CreationTime))).ToArray<FileInfo>())
                        {
                            if (shortTermFile.FullName != this.MyFullLogFileNameShortTerm)
                            {
                                shortTermFile.Delete();
                                --length1;
                                if (length1 == this.CountShortTermLogs)
                                    break;
                            }
                        }
                    }
                    // Same pruning for LongTerm with a limit of 36 monthly files, which is three
                    // years.
                    int length2 = ((IEnumerable<FileInfo>)fileInfo2.Directory.GetFiles()).Count<FileInfo>();
                    if (length2 > 36)
                    {
                        foreach (FileInfo longTermFile in ((IEnumerable<FileInfo>)((IEnumerable<FileInfo>)new FileInfo(this.MyFullLogFileNameLongTerm).Directory.GetFiles()).OrderBy<FileInfo, DateTime>((Func<FileInfo, DateTime>)(p => p.CreationTime))).ToArray<FileInfo>())
                        {
                            if (longTermFile.FullName != this.MyFullLogFileNameLongTerm)
                            {
                                longTermFile.Delete();
                                --length2;
                                if (length2 == 36)
                                    break;
                            }
                        }
                    }
                    this.inOpen = false;
                }
                catch (Exception)
                {
                    // inOpen is cleared even on failure, so threads waiting in the sleep loop are
                    // released.
                    this.inOpen = false;
                }
            }
        }

        /// <summary>
        /// Creates the single Logger under a lock on first access; that first access also starts
        /// the logging thread and both timers.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                lock (Logger.LockGetInstance)
                {
                    if (Logger.MyInstance == null)
                        Logger.MyInstance = new Logger();
                }
                return Logger.MyInstance;
            }
        }

        /// <summary>
        /// The values are powers of two but are only compared for equality here. DisplayLog goes to
        /// the event only, and ShortTermError and Internal reach only the short-term file.
        /// </summary>
        public enum LogLevel
        {
            ErrorLog = 0,
            LifeTime = 1,
            LongTerm = 2,
            ShortTerm = 4,
            ShortTermError = 8,
            Internal = 16,
            LongTermError = 32,
            DisplayLog = 64,
        }

        /// <summary>
        /// Signature of LogDisplayString handlers, which receive the raw DisplayLog message.
        /// </summary>
        public delegate void StringDelegate(string s);
    }
}
