/*
 * Defines a LogLevel enumeration and a logger interface with six severity methods. Each method
 * takes a message plus params arguments, in four overloads: the message alone, with an exception,
 * with a format provider, or with both.
 */
using System;

namespace ZalreLin.Utilities.Logger
{
    /// <summary>
    /// No member has an explicit value, so the levels number from 0 upward, Trace to Fatal.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Warn,
        Error,
        Fatal
     }

    /// <summary>
    /// When an overload takes both, the Exception comes first, then the IFormatProvider, then the
    /// message and its params arguments.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Debug, Info, Warn, Error and Fatal below repeat this four-overload pattern.
        /// </summary>
        void Trace(string msg, params object[] args);
        void Trace(System.Exception ex, string msg, params object[] args);
        void Trace(IFormatProvider fmt, string msg, params object[] args);
        void Trace(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

        void Debug(string msg, params object[] args);
        void Debug(System.Exception ex, string msg, params object[] args);
        void Debug(IFormatProvider fmt, string msg, params object[] args);
        void Debug(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

        void Info(string msg, params object[] args);
        void Info(System.Exception ex, string msg, params object[] args);
        void Info(IFormatProvider fmt, string msg, params object[] args);
        void Info(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

        void Warn(string msg, params object[] args);
        void Warn(System.Exception ex, string msg, params object[] args);
        void Warn(IFormatProvider fmt, string msg, params object[] args);
        void Warn(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

        void Error(string msg, params object[] args);
        void Error(System.Exception ex, string msg, params object[] args);
        void Error(IFormatProvider fmt, string msg, params object[] args);
        void Error(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

        void Fatal(string msg, params object[] args);
        void Fatal(System.Exception ex, string msg, params object[] args);
        void Fatal(IFormatProvider fmt, string msg, params object[] args);
        void Fatal(System.Exception ex, IFormatProvider fmt, string msg, params object[] args);

    }
}
