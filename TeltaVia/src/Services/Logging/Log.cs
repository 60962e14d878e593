/*
 * Collects log entries as tab-separated text lines in an in-memory buffer for the session. The
 * level-named methods pass through WriteLogMessage, which filters by level and then hands the
 * message and the exception to Write or WriteException as separate entries. The public Write and
 * WriteException overloads skip that filter and record caller details. GetSessionLogs returns
 * everything buffered, and ClearSessionLogs empties it.
 */
using System;
using System.Text;

namespace TeltaVia.Services.Logging
{
    public class Log : ILog
    {
        /// <summary>
        /// Holds every entry since creation or the last ClearSessionLogs call, with no size limit.
        /// </summary>
        readonly StringBuilder _logStorage = new StringBuilder();

        public void Trace(string message, Exception exception = null)
        {
            WriteLogMessage("Trace", message, exception);
        }
        public void Debug(string message, Exception exception = null)
        {
            WriteLogMessage("Debug", message, exception);
        }

        public void Debug(Exception exception)
        {
            WriteLogMessage("Debug", null, exception);
        }

        public void Info(string message, Exception exception = null)
        {
            WriteLogMessage("Info", message, exception);
        }

        public void Warning(string message, Exception exception = null)
        {
            WriteLogMessage("Warning", message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            WriteLogMessage("Error", message, exception);
        }

        public void Error(Exception exception)
        {
            WriteLogMessage("Error", null, exception);
        }

        public void Fatal(string message, Exception exception = null)
        {
            WriteLogMessage("Fatal", message, exception);
        }

        void WriteLogMessage(string logLevel, string message, Exception e)
        {
            if (!Enum.TryParse(logLevel, out LogLevels level) || level < LogLevels.Info)
                return;
            if (message != null)
                Write(level, null, message, null, 0);
            if (e != null)
                WriteException(level, null, e, null, 0);
        }

        public void Write(LogLevels logLevel, object caller, string message, string callerMemberName,
            int lineNumber)
        {
            // Time uses the "T" long-time pattern of UtcNow. A null caller or member name leaves
            // its slot empty, so Info("hi") gives "<time>\tInfo\t::0\thi".
            var entry =
                string.Format("{0:T}\t{1}\t{2}::{3}:{4}\t{5}", DateTime.UtcNow, logLevel, caller?.GetType().Name,
                    callerMemberName, lineNumber, message);

            _logStorage.Append(entry);
            _logStorage.AppendLine();
        }

        public void WriteException(LogLevels logLevel, object caller, string message, Exception e,
            string callerMemberName, int lineNumber)
        {
            // Writes two entries: the message line first, then the exception text.
            Write(logLevel, caller, message, callerMemberName, lineNumber);
            WriteException(logLevel, caller, e, callerMemberName, lineNumber);
        }

        public void WriteException(LogLevels logLevel, object caller, Exception e, string callerMemberName,
            int lineNumber)
        {
            // A null exception still writes an entry, with an empty message slot.
            Write(logLevel, caller, e?.ToString(), callerMemberName, lineNumber);
        }

        public string GetSessionLogs()
        {
            return _logStorage.ToString();
        }

        public void ClearSessionLogs()
        {
            _logStorage.Clear();
        }
    }
}
