/*
 * Writes log lines to a file from one dedicated thread. Callers only put a message, start or stop
 * request in a concurrent queue and signal an AutoResetEvent. The thread wakes, empties the queue
 * in order and handles each request, so all file access happens on that thread. A message that
 * arrives with no open file opens one first, and each start closes the current file and opens a
 * new one with a header.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Android.Content.PM;
using Put.Io.Client.Android.Code.Classes.Entities;

// ReSharper disable InconsistentNaming


namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public class Logger
    {
        private class Request
        {
        }

        private class MessageRequest : Request
        {
            public readonly string Message;

            public MessageRequest(string message)
            {
                Message = message;
            }
        }

        private class LogStartRequest : Request
        {
        }

        private class LogStopRequest : Request
        {
        }

        private static readonly object Lock = new object();

        private static Logger _instance;

        /// <summary>
        /// The instance is created on first use under a lock, and the constructor starts the writer
        /// thread, so only one thread is started.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                lock (Lock)
                {
                    if (_instance == null)
                    {
                        _instance = new Logger();
                    }
                }

                return _instance;
            }
        }


        private readonly ConcurrentQueue<Request> _logMessageQueue;
        /// <summary>
        /// Several Set calls may wake the thread only once, which is enough because each wake
        /// empties the whole queue.
        /// </summary>
        private readonly AutoResetEvent _signal;

        private FileStream _logFile;
        /// <summary>
        /// Path of the newest file opened; null until the first one and kept after a stop.
        /// </summary>
        private string _logFileLocation;

        public string GetLogLocation()
        {
            return _logFileLocation;
        }

        private Logger()
        {
            _logMessageQueue = new ConcurrentQueue<Request>();
            _signal = new AutoResetEvent(false);
            _logFileLocation = null;
            var loggerThread = new Thread(OnThreadStart);
            loggerThread.Start();
        }

        private void OnThreadStart()
        {
            while (true)
            {
                if (_signal.WaitOne())
                {
                    while (_logMessageQueue.TryDequeue(out var request))
                    {
                        switch (request)
                        {
                            case MessageRequest messageRequest:
                                OnLogMessageReceived(messageRequest.Message);
                                break;
                            case LogStartRequest _:
                                OnLogStartRequested();
                                break;
                            case LogStopRequest _:
                                OnLogStopRequested();
                                break;
                        }
                    }
                }
            }
        }

        private void OnLogMessageReceived(string message)
        {
            // Opens a file on demand, so Log works without a prior Start. If opening failed the
            // write throws, the error is swallowed and the message is lost.
            if (_logFile == null)
                OnLogStartRequested();

            try
            {
                var buffer = new UTF8Encoding(true).GetBytes(message + Environment.NewLine);
                _logFile.Write(buffer, 0, buffer.Length);
                // Flushing to disk after every line keeps lines already written if the process
                // ends.
                _logFile.Flush(true);
            }
            catch
            {
                // ignored
            }
        }

        private void OnLogStartRequested()
        {
            // Closes any open file first, so every start begins a new file.
            OnLogStopRequested();

            try
            {
                var packageInfo = Utilities.GetApplicationPackageInformation();

                var headerMessage = "";
                headerMessage += $"[----] LOG START TIME : {DateTime.Now}" + Environment.NewLine;
                headerMessage += $"[----] USER : {Account.AccountDetails?.Username ?? ApplicationSettings.GetInstance()?.Username}" + Environment.NewLine;
                headerMessage += $"[----] VERSION_CODE : {packageInfo.VersionCode}" + Environment.NewLine;
                headerMessage += $"[----] VERSION_NAME : {packageInfo.VersionName}" + Environment.NewLine;

                // The name is the current tick count, and CreateNew throws rather than overwrite
                // an existing file.
                var fsFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" +
                                 DateTime.Now.Ticks + ".log";

                var buffer = new UTF8Encoding(true).GetBytes(headerMessage);
                _logFile = new FileStream(_logFileLocation = fsFileName, FileMode.CreateNew);
                _logFile.Write(buffer, 0, buffer.Length);
                _logFile.Flush(true);
            }
            catch
            {
                // ignored
            }
        }

        private void OnLogStopRequested()
        {
            if (_logFile == null)
                return;

            try
            {
                _logFile.Flush(true);
                _logFile.Close();
                _logFile = null;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The logging setting is checked at call time, so messages logged while it is off are
        /// lost, not held back. The caller name comes from the current stack trace, and only the
        /// exception's message is kept.
        /// </summary>
        public void Log(string message, Exception exception = null)
        {
            try
            {
                if (!ApplicationSettings.GetInstance().EnableLogging)
                    return;

                var trace = new StackTrace();

                var callerClassName = Utilities.GetProperStackTraceString(trace);

                message = $"[{DateTime.Now.Ticks}] >> {message}. ( logged by \"{callerClassName}\" " +
                          (exception == null ? "" : $", ExceptionMessage='{exception.Message}'") +
                          " )";
                
                _logMessageQueue.Enqueue(new MessageRequest(message));
                _signal.Set();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Start and Stop go through the same queue, so they take effect after any messages queued
        /// before them.
        /// </summary>
        public void Start()
        {
            _logMessageQueue.Enqueue(new LogStartRequest());
            _signal.Set();
        }

        public void Stop()
        {
            _logMessageQueue.Enqueue(new LogStopRequest());
            _signal.Set();
        }
    }
}
