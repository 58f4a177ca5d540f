/*
 * Adapts the ETS SDK's logger to the ILogger interface: each member hands its arguments unchanged
 * to the Knx.Ets.Sdk.Logger given to the constructor and returns that logger's result, adding no
 * filtering, formatting or state of its own.
 */
using System;

namespace Ixmebex.KnxPanel.Service
{
    /// <summary>
    /// <see cref="ILogger"/> that forwards every call to the wrapped ETS logger.
    /// </summary>
    sealed internal class EtsLogger : ILogger
    {
        private readonly Knx.Ets.Sdk.Logger _logger;

        /// <summary>
        /// The logger is stored without a null check, so a null one is accepted here and makes each
        /// later call throw NullReferenceException.
        /// </summary>
        public EtsLogger(Knx.Ets.Sdk.Logger logger)
        {
            _logger = logger;
        }

        public void Debug(object message) => _logger.Debug(message);
        public void Debug(object message, Exception exception) => _logger.Debug(message, exception);
        public void DebugFormat(string format, params object[] args) => _logger.DebugFormat(format, args);
        /// <summary>
        /// The IFormatProvider overloads pass the provider on, so the caller, not this class,
        /// decides the formatting culture.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args) => _logger.DebugFormat(provider, format, args);

        public void Info(object message) => _logger.Info(message);
        public void Info(object message, Exception exception) => _logger.Info(message, exception);
        public void InfoFormat(string format, params object[] args) => _logger.InfoFormat(format, args);
        public void InfoFormat(IFormatProvider provider, string format, params object[] args) => _logger.InfoFormat(provider, format, args);

        public void Warn(object message) => _logger.Warn(message);
        public void Warn(object message, Exception exception) => _logger.Warn(message, exception);
        public void WarnFormat(string format, params object[] args) => _logger.WarnFormat(format, args);
        public void WarnFormat(IFormatProvider provider, string format, params object[] args) => _logger.WarnFormat(provider, format, args);

        public void Error(object message) => _logger.Error(message);
        public void Error(object message, Exception exception) => _logger.Error(message, exception);
        public void ErrorFormat(string format, params object[] args) => _logger.ErrorFormat(format, args);
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) => _logger.ErrorFormat(provider, format, args);

        /// <summary>
        /// Each level flag is read from the ETS logger on every access. Nothing is cached here.
        /// </summary>
        public bool IsDebugEnabled => _logger.IsDebugEnabled;
        public bool IsInfoEnabled => _logger.IsInfoEnabled;
        public bool IsWarnEnabled => _logger.IsWarnEnabled;
        public bool IsErrorEnabled => _logger.IsErrorEnabled;
    }
}
