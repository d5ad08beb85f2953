// Stand-in for the host's SDK: the plug-in log, written to standard error.
using System;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    /// <summary>
    /// A plug-in's log.
    /// </summary>
    public interface IDtpLog
    {
        void Trace(string message);

        void Info(string message);

        IDtpLog Error(string message);

        void Debug(Exception exception, string message);
    }

    /// <summary>
    /// Writes each entry to standard error, under the log's id.
    /// </summary>
    public class DtpLog : IDtpLog
    {
        private readonly string _logId;

        public DtpLog(string logId)
        {
            _logId = logId;
        }

        /// <summary>
        /// Writes a trace entry.
        /// </summary>
        public void Trace(string message) => Write("TRACE", message);

        /// <summary>
        /// Writes an info entry.
        /// </summary>
        public void Info(string message) => Write("INFO", message);

        /// <summary>
        /// Writes an error entry; details follow on the returned log.
        /// </summary>
        public IDtpLog Error(string message)
        {
            Write("ERROR", message);
            return this;
        }

        /// <summary>
        /// Writes a debug entry with the exception.
        /// </summary>
        public void Debug(Exception exception, string message) => Write("DEBUG", $"{message} {exception}");

        /// <summary>
        /// Writes one entry.
        /// </summary>
        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"[{_logId}] {level}: {message}");
        }
    }
}
