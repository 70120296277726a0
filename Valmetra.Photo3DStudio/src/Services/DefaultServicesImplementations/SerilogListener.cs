/*
 * Forwards Catel log entries to Serilog's static logger, mapping debug, info, warning and error to
 * the matching Serilog levels. Each entry uses one message template whose named properties carry
 * the source type, message text, extra data and log data. The timestamp argument is not passed on.
 */
using Catel.Logging;

using Serilog;

using System;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    public class SerilogListener : LogListenerBase
    {

        protected override void Debug(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
            Serilog.Log.Debug("Catel logging {TargetType} {Message} {ExtraData} {LogData}", log.TargetType, message, extraData, logData);
        }

        protected override void Info(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
            Serilog.Log.Information("Catel logging {TargetType} {Message} {ExtraData} {LogData}", log.TargetType, message, extraData, logData);
        }

        protected override void Warning(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
            Serilog.Log.Warning("Catel logging {TargetType} {Message} {ExtraData} {LogData}", log.TargetType, message, extraData, logData);
        }

        protected override void Error(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
            Serilog.Log.Error("Catel logging {TargetType} {Message} {ExtraData} {LogData}", log.TargetType, message, extraData, logData);
        }

        protected override void Status(ILog log, string message, object extraData, LogData logData, DateTime time)
        {
            // Status messages are written at Information level with the same template, so in
            // Serilog output they cannot be told apart from info entries.
            Serilog.Log.Information("Catel logging {TargetType} {Message} {ExtraData} {LogData}", log.TargetType, message, extraData, logData);
        }
    }
}
