/*
 * Adds four level-specific helpers to ILog. Debug and Info write a message through Write; Error
 * and Fatal write an exception through WriteException. Each passes the caller object along with
 * the calling member name and line, which the compiler fills in through CallerMemberName and
 * CallerLineNumber.
 */
using System;
using System.Runtime.CompilerServices;

namespace TeltaVia.Services.Logging
{
    /// <summary>
    /// Logging with the caller object first; the member name and line are filled in by the
    /// compiler unless given.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Only Debug lets the message be left out. Passing callerMemberName or lineNumber
        /// explicitly replaces the compiler-supplied values, for example so that a forwarding
        /// helper can keep the original call site.
        /// </summary>
        public static void Debug(this ILog log, object caller, string message = null,
            [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Write(LogLevels.Debug, caller, message, callerMemberName, lineNumber);
        }

        public static void Info(this ILog log, object caller, string message,
            [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Write(LogLevels.Info, caller, message, callerMemberName, lineNumber);
        }

        public static void Error(this ILog log, object caller, Exception exception,
            [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.WriteException(LogLevels.Error, caller, exception, callerMemberName, lineNumber);
        }

        public static void Fatal(this ILog log, object caller, Exception exception,
            [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.WriteException(LogLevels.Fatal, caller, exception, callerMemberName, lineNumber);
        }
    }
}
