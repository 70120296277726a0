// Stands in for Catel (Catel.Logging): loggers per type that hand each entry to the registered listeners.
namespace Catel.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public enum LogEvent
    {
        Debug,
        Info,
        Warning,
        Error,
        Status,
    }

    public class LogData : Dictionary<string, object>
    {
    }

    public interface ILog
    {
        Type TargetType { get; }
        void WriteWithData(string message, object extraData, LogData logData, LogEvent logEvent);
    }

    public interface ILogListener
    {
        void Write(ILog log, string message, LogEvent logEvent, object extraData, LogData logData, DateTime time);
    }

    public abstract class LogListenerBase : ILogListener
    {
        public void Write(ILog log, string message, LogEvent logEvent, object extraData, LogData logData, DateTime time)
        {
            switch (logEvent)
            {
                case LogEvent.Debug: Debug(log, message, extraData, logData, time); break;
                case LogEvent.Info: Info(log, message, extraData, logData, time); break;
                case LogEvent.Warning: Warning(log, message, extraData, logData, time); break;
                case LogEvent.Error: Error(log, message, extraData, logData, time); break;
                case LogEvent.Status: Status(log, message, extraData, logData, time); break;
            }
        }

        protected virtual void Debug(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
        }

        protected virtual void Info(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
        }

        protected virtual void Warning(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
        }

        protected virtual void Error(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
        }

        protected virtual void Status(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
        }
    }

    public class Log : ILog
    {
        public Log(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }

        public void WriteWithData(string message, object extraData, LogData logData, LogEvent logEvent) => LogManager.Write(this, message, logEvent, extraData, logData);
    }

    public static class LogExtensions
    {
        public static void Debug(this ILog log, string message, params object[] args) => log.WriteWithData(Format(message, args), null, null, LogEvent.Debug);
        public static void Info(this ILog log, string message, params object[] args) => log.WriteWithData(Format(message, args), null, null, LogEvent.Info);
        public static void Warning(this ILog log, string message, params object[] args) => log.WriteWithData(Format(message, args), null, null, LogEvent.Warning);
        public static void Error(this ILog log, string message, params object[] args) => log.WriteWithData(Format(message, args), null, null, LogEvent.Error);
        public static void Error(this ILog log, Exception exception, string message = "", params object[] args) => log.WriteWithData($"{Format(message, args)} {exception}", exception, null, LogEvent.Error);

        public static Exception ErrorAndCreateException<TException>(this ILog log, string message, params object[] args)
            where TException : Exception
        {
            log.Error(message, args);
            return (Exception)Activator.CreateInstance(typeof(TException), Format(message, args));
        }

        private static string Format(string message, object[] args) => args is null || args.Length == 0 ? message : string.Format(message, args);
    }

    public static class LogManager
    {
        private static readonly List<ILogListener> Listeners = new List<ILogListener>();

        public static ILog GetLogger(Type type) => new Log(type);

        public static ILog GetCurrentClassLogger() => new Log(new StackFrame(1, false).GetMethod()?.DeclaringType ?? typeof(object));

        public static void AddListener(ILogListener listener)
        {
            lock (Listeners)
            {
                Listeners.Add(listener);
            }
        }

        public static void RemoveListener(ILogListener listener)
        {
            lock (Listeners)
            {
                Listeners.Remove(listener);
            }
        }

        public static IEnumerable<ILogListener> GetListeners()
        {
            lock (Listeners)
            {
                return Listeners.ToList();
            }
        }

        internal static void Write(ILog log, string message, LogEvent logEvent, object extraData, LogData logData)
        {
            var time = DateTime.Now;
            foreach (var listener in GetListeners())
            {
                listener.Write(log, message, logEvent, extraData, logData, time);
            }
        }
    }
}
