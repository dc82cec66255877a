/*
 * Records log entries in memory, writes each one's text form to files, and then tells OnLog
 * subscribers. Debug and Error build a Log stamped with local time and a sender name. Add stores
 * and writes that Log under a single lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PanaceaLib.Logging
{
    public enum LogVerbosity
    {
        Debug,
        Normal,
        Important
    }

    public class Log
    {
        public DateTime Time { get; set; }
        public string Sender { get; set; }
        public string Message { get; set; }
        public LogVerbosity Verbosity { get; set; }
        public bool IsError { get; set; }

        public override string ToString()
        {
            // An error entry puts ERROR before the bracketed sender; a null Sender gives empty
            // brackets.
            return $"{Time:yyyy-MM-dd HH:mm:ss} {(IsError ? "ERROR " : "")}[{Sender}] {Message}";
        }
    }

    /// <summary>
    ///     Keeps the logs in memory and writes them to log.txt, errors also to error.txt, under Utils.Path().
    /// </summary>
    public class Logger
    {
        private readonly object _lock = new object();

        public List<Log> Logs { get; } = new List<Log>();

        public event EventHandler<Log> OnLog;

        public void Debug(object sender, string message)
        {
            Add(new Log { Time = DateTime.Now, Sender = SenderName(sender), Message = message, Verbosity = LogVerbosity.Debug });
        }

        public void Error(LogVerbosity verbosity, object sender, string message)
        {
            Add(new Log { Time = DateTime.Now, Sender = SenderName(sender), Message = message, Verbosity = verbosity, IsError = true });
        }

        private static string SenderName(object sender)
        {
            // A string is used as the name itself, and any other object gives its runtime type's
            // short name, so passing a BoundTerminal instance logs as BoundTerminal.
            return sender == null ? null : sender as string ?? sender.GetType().Name;
        }

        private void Add(Log log)
        {
            lock (_lock)
            {
                Logs.Add(log);
                // An IOException from either file, such as one held open elsewhere, is ignored;
                // the entry is already in Logs by then.
                try
                {
                    File.AppendAllText(System.IO.Path.Combine(Utils.Path(), "log.txt"), log + Environment.NewLine);
                    if (log.IsError)
                        File.AppendAllText(System.IO.Path.Combine(Utils.Path(), "error.txt"), log + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
            // OnLog is raised after the lock is released, so slow handlers don't hold up logging
            // on other threads.
            OnLog?.Invoke(this, log);
        }
    }
}
