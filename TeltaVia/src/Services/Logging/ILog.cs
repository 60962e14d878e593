/*
 * Logging contract with two layers. Convenience methods per level take a message and an optional
 * exception. The Write and WriteException methods also carry the calling object, the caller member
 * name and a line number. The contract also returns the logs gathered for the current session as
 * one string, and lets callers clear them.
 */
using System;
using System.Runtime.CompilerServices;

namespace TeltaVia.Services.Logging
{
    public interface ILog
    {
        #region Ready-to-use methods

        void Trace(string message, Exception exception = null);

        void Debug(string message, Exception exception = null);
        void Debug(Exception exception);

        void Info(string message, Exception exception = null);

        void Warning(string message, Exception exception = null);

        void Error(string message, Exception exception = null);

        void Error(Exception exception);

        void Fatal(string message, Exception exception = null);

        #endregion

        #region Functions responsible for logging

        void Write(
            LogLevels logLevel,
            object caller, string message,
            string callerMemberName,
            int lineNumber
        );

        void WriteException(
            LogLevels logLevel,
            object caller, string message, Exception e,
            string callerMemberName,
            int lineNumber
        );

        void WriteException(
            LogLevels logLevel,
            object caller, Exception e,
            string callerMemberName,
            int lineNumber
        );

        #endregion
        string GetSessionLogs();
        void ClearSessionLogs();
    }

    /// <summary>
    /// Enum values follow declaration order, from Verbose as 0 to Fatal as 5, so comparing levels
    /// numerically follows that order.
    /// </summary>
    public enum LogLevels
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
