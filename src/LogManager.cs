/*
 * Writes each message to a native trace function and, depending on level, also to a daily file in
 * the app's local data folder. Critical and Exception messages go to the main log, ErrorCode
 * messages to a separate error-code log, and None messages only to the trace. File writes are
 * serialized by a one-slot semaphore. A background cleanup keeps the newest seven files for each
 * prefix.
 */
namespace TaldeNo
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Storage;

    internal class LogManager
    {
        /// <summary>
        /// Set when cleanup starts, so cleanup runs at most once per process.
        /// </summary>
        private static bool isCleanUp = false;
        private static readonly string logFolder = "log";
        private static readonly string logFileNamePrefix = "TaldeNoMainPage";
        private static readonly string errorLogFileNamePrefix = "TaldeNoMainPage_ErrorCode";

        private static readonly SemaphoreSlim Locker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set on the first file write, so cleanup does nothing until at least one file log has
        /// been written.
        /// </summary>
        private static StorageFolder uwpLocalFolder = null;
        private static string uwpLogFolderPath = string.Empty;

        /// <summary>
        /// The order matters: Log chooses the file by comparing levels, so None &lt; Critical &lt;
        /// Exception &lt; ErrorCode must hold.
        /// </summary>
        public enum LogLevel
        {
            None,
            Critical,
            Exception,
            ErrorCode
        };

        [DllImport("SellaTraETWLib.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern void TraceLoggerWriteA(string message);

        public static void Log(string logMessage, LogLevel logLevel = LogLevel.None, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                string logData = string.Format("[{0}][{1}]: {2}", memberName, sourceLineNumber, logMessage);
                if (logLevel == LogLevel.Exception)
                {
                    logData = "===== [Exception] ===== : " + logData;
                }
                else if (logLevel == LogLevel.ErrorCode)
                {
                    logData = "===== [ErrorCode] ===== : " + logData;
                }

                TraceLoggerWriteA(logData);

                // True only for Critical and Exception, which go to the main log; ErrorCode takes
                // the next branch and None writes no file.
                if (LogLevel.None < logLevel && logLevel < LogLevel.ErrorCode)
                {
                    WriteCriticalLog(logFileNamePrefix, logData);
                }
                else if (logLevel == LogLevel.ErrorCode)
                {
                    WriteCriticalLog(errorLogFileNamePrefix, logData);
                }
            }
            catch (Exception ex)
            {
                // Failures are printed to the console and not rethrown, so logging never throws to
                // the caller.
                Console.WriteLine(ex.Message);
            }
        }

        public static void CleanupLogFilesWithTask()
        {
            // Runs on the thread pool, so the caller does not wait for files to be deleted.
            Task.Run(() =>
            {
                Log("Start", LogLevel.Critical);
                try
                {
                    if (!isCleanUp && uwpLocalFolder != null)
                    {
                        // Set before any deletion, so a second call made while this one runs skips
                        // the cleanup.
                        isCleanUp = true;
                        var logFolderPath = System.IO.Path.Combine(uwpLocalFolder.Path, logFolder);
                        var logDirInfo = new DirectoryInfo(logFolderPath);

                        string[] prefixes = new string[]
                        {
                            logFileNamePrefix,
                            errorLogFileNamePrefix
                        };

                        foreach (var prefix in prefixes)
                        {
                            int deleteFailCount = 0;

                            // Each question mark matches one character, the eight-digit yyyyMMdd
                            // date that WriteCriticalLog puts in the file name.
                            var logFileInfos = logDirInfo.GetFiles(prefix + "_????????.log").ToList();
                            // Sorts newest first by creation time, so the oldest file is always at
                            // the end of the list.
                            logFileInfos.Sort((x, y) => -x.CreationTime.CompareTo(y.CreationTime));

                            // Deletes from the end until seven files remain, and stops after three
                            // failed deletes for this prefix. For example, ten files lead to three
                            // deletions.
                            while (logFileInfos.Count > 7 && deleteFailCount < 3)
                            {
                                try
                                {
                                    // Logged at level None, so the deletion message reaches only
                                    // the trace and writes no file during cleanup.
                                    Log(string.Format("Delete \"{0}\", dateTime = {1}", logFileInfos.Last().FullName, logFileInfos.Last().CreationTime), LogLevel.None);
                                    logFileInfos.Last().Delete();
                                    logFileInfos.RemoveAt(logFileInfos.Count - 1);
                                }
                                catch (Exception ex)
                                {
                                    Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogLevel.Exception);
                                    ++deleteFailCount;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogLevel.Exception);
                }
                Log("End", LogLevel.Critical);
            });
        }

        /// <summary>
        /// async void: Log does not wait for the write, and the caller cannot see its completion or
        /// failures.
        /// </summary>
        private static async void WriteCriticalLog(string prefix, string logMessage)
        {
            // The timestamp and file name are taken before waiting on the lock, so they reflect
            // when Log was called; each local date gets its own file.
            var logTime = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}]";
            var logFileName = $"{prefix}_{DateTime.Now:yyyyMMdd}.log";

            await Locker.WaitAsync();

            try
            {
                // The local data folder and log directory are set up lazily on the first write,
                // inside the lock, so only one caller creates them.
                if (uwpLocalFolder == null)
                {
                    uwpLocalFolder = ApplicationData.Current.LocalFolder;
                    uwpLogFolderPath = Path.Combine(uwpLocalFolder.Path, logFolder);
                    if (!Directory.Exists(uwpLogFolderPath))
                    {
                        Directory.CreateDirectory(uwpLogFolderPath);
                    }
                }

                File.AppendAllText(Path.Combine(uwpLogFolderPath, logFileName), logTime + logMessage + "\n");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reached after both success and a caught failure, so the semaphore is released after
            // every write attempt.
            Locker.Release();
        }
    }
}
