using System.ComponentModel;

namespace Ixmebex.KnxPanel.Service
{
    /// <summary>
    /// Creates named loggers for the logging interface.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Get logger instance for specified name
        /// </summary>
        /// <remarks>
        /// In most cases type can be passed via typeof(MyType) operator.
        /// </remarks>
        ILogger GetLogger([Localizable(false)] string name);
    }
}
