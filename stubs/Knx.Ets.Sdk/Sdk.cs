// Stand-in for the ETS SDK (Knx.Ets.Sdk): ETS is a host program that no registry serves.
// Only the members that the add-in and the host example call are here.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Knx.Ets.Sdk
{
    /// <summary>
    /// Writes each entry as one trace line with its level and the logger's name.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public bool IsDebugEnabled => true;
        public bool IsInfoEnabled => true;
        public bool IsWarnEnabled => true;
        public bool IsErrorEnabled => true;

        public void Debug(object message) => Write("DEBUG", message, null);
        public void Debug(object message, Exception exception) => Write("DEBUG", message, exception);
        public void DebugFormat(string format, params object[] args) => Write("DEBUG", Format(null, format, args), null);
        public void DebugFormat(IFormatProvider provider, string format, params object[] args) => Write("DEBUG", Format(provider, format, args), null);

        public void Info(object message) => Write("INFO", message, null);
        public void Info(object message, Exception exception) => Write("INFO", message, exception);
        public void InfoFormat(string format, params object[] args) => Write("INFO", Format(null, format, args), null);
        public void InfoFormat(IFormatProvider provider, string format, params object[] args) => Write("INFO", Format(provider, format, args), null);

        public void Warn(object message) => Write("WARN", message, null);
        public void Warn(object message, Exception exception) => Write("WARN", message, exception);
        public void WarnFormat(string format, params object[] args) => Write("WARN", Format(null, format, args), null);
        public void WarnFormat(IFormatProvider provider, string format, params object[] args) => Write("WARN", Format(provider, format, args), null);

        public void Error(object message) => Write("ERROR", message, null);
        public void Error(object message, Exception exception) => Write("ERROR", message, exception);
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", Format(null, format, args), null);
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) => Write("ERROR", Format(provider, format, args), null);

        /// <summary>
        /// A call without arguments logs the text as it is, so braces in it need no escaping.
        /// </summary>
        private static string Format(IFormatProvider provider, string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(provider ?? CultureInfo.CurrentCulture, format, args);
        }

        private void Write(string level, object message, Exception exception)
        {
            Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {_name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }

    /// <summary>
    /// Base of the objects that ETS keeps in a project or in its master data.
    /// </summary>
    public class DomObject
    {
        public DomObject(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Id : $"{Id} {Name}";
    }

    /// <summary>
    /// Notifications that an add-in sends to its host.
    /// </summary>
    public interface IHostNotification
    {
        void ShowAppHelp();
    }
}
