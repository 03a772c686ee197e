/*
 * Keeps one process-wide list of log entries, each with its type, its local time and its text.
 * AddLog appends under a static lock, so sessions and background script tasks can log at the same
 * time.
 */
using System;
using System.Collections.Generic;

namespace Utilities.DCMLog
{
    public enum LogType
    {
        Info,
        Error
    }

    public class Log
    {
        public LogType LogType { get; set; }
        public DateTime LogTime { get; set; }
        public string LogDescription { get; set; }
    }

    //The log entries of every session, kept in one list
    public class LogManager
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Static, so every session in the process shares it. AddLog is the only writer shown.
        /// </summary>
        public static List<Log> Logs = new List<Log>();

        public static void AddLog(LogType logType, string logDescription)
        {
            lock (logLock)
            {
                // Entries are stamped with the local time.
                Logs.Add(new Log() { LogType = logType, LogTime = DateTime.Now, LogDescription = logDescription });
            }
        }
    }
}
