using System;

namespace Ixmebex.KnxPanel.Service
{
    /// <summary>
    /// This is a collection of minimal Log4Net usage
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log a message object with the <see cref="LogLevel.Debug"/> level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        void Debug(object message);

        /// <summary>
        /// Log a message and exception with the <see cref="LogLevel.Debug"/> level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        void Debug(object message, Exception exception);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Debug"/> level.
        /// </summary>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void DebugFormat(string format, params object[] args);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Debug"/> level.
        /// </summary>
        /// <param name="provider">An <see cref="IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void DebugFormat(IFormatProvider provider, string format, params object[] args);

        /// <summary>
        /// Log a message object with the <see cref="LogLevel.Info"/> Level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        void Info(object message);

        /// <summary>
        /// Log a message and exception with the <see cref="LogLevel.Info"/> level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        void Info(object message, Exception exception);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Info"/> level.
        /// </summary>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void InfoFormat(string format, params object[] args);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Info"/> level.
        /// </summary>
        /// <param name="provider">An <see cref="IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void InfoFormat(IFormatProvider provider, string format, params object[] args);

        /// <summary>
        /// Log a message object with the <see cref="LogLevel.Warn"/> Level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        void Warn(object message);

        /// <summary>
        /// Log a message and exception with the <see cref="LogLevel.Warn"/> level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        void Warn(object message, Exception exception);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Warn"/> level.
        /// </summary>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void WarnFormat(string format, params object[] args);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Warn"/> level.
        /// </summary>
        /// <param name="provider">An <see cref="IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

        /// <summary>
        /// Log a message object with the <see cref="LogLevel.Error"/> Level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        void Error(object message);

        /// <summary>
        /// Log a message and exception with the <see cref="LogLevel.Error"/> level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        void Error(object message, Exception exception);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Error"/> level.
        /// </summary>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void ErrorFormat(string format, params object[] args);

        /// <summary>
        /// Logs a formatted message string with the <see cref="LogLevel.Error"/> level.
        /// </summary>
        /// <param name="provider">An <see cref="IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A string containing zero or more format items.</param>
        /// <param name="args">An <see cref="Object"/> array containing zero or more objects to format.</param>
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);


        /// <summary>
        /// Checks if this logger is enabled for the <see cref="LogLevel.Debug"/> level.
        /// </summary>
        /// <value><c>true</c> if this logger is enabled for <see cref="LogLevel.Debug"/> events,
        /// <c>false</c> otherwise.</value>
        /// <remarks>
        /// <para>
        /// This function is intended to lessen the computational cost of
        /// disabled log debug statements.
        /// </para>
        /// </remarks>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Checks if this logger is enabled for the <see cref="LogLevel.Info"/> level.
        /// </summary>
        /// <value><c>true</c> if this logger is enabled for <see cref="LogLevel.Info"/> events,
        /// <c>false</c> otherwise.</value>
        /// <remarks>
        /// <para>
        /// This function is intended to lessen the computational cost of
        /// disabled log info statements.
        /// </para>
        /// </remarks>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Checks if this logger is enabled for the <see cref="LogLevel.Warn"/> level.
        /// </summary>
        /// <value><c>true</c> if this logger is enabled for <see cref="LogLevel.Warn"/> events,
        /// <c>false</c> otherwise.</value>
        /// <remarks>
        /// <para>
        /// This function is intended to lessen the computational cost of
        /// disabled log warn statements.
        /// </para>
        /// </remarks>
        bool IsWarnEnabled { get; }

        /// <summary>
        /// Checks if this logger is enabled for the <see cref="LogLevel.Error"/> level.
        /// </summary>
        /// <value><c>true</c> if this logger is enabled for <see cref="LogLevel.Error"/> events,
        /// <c>false</c> otherwise.</value>
        /// <remarks>
        /// <para>
        /// This function is intended to lessen the computational cost of
        /// disabled log error statements.
        /// </para>
        /// </remarks>
        bool IsErrorEnabled { get; }
    }
}
