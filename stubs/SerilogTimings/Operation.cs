// Stand-in for SerilogTimings' Operation (the package is not served): a timed operation that
// logs its message template with the elapsed time through Serilog's static Log.
using System;
using System.Diagnostics;
using System.Linq;
using Serilog;

namespace SerilogTimings
{
    public class Operation : IDisposable
    {
        private readonly string _messageTemplate;
        private readonly object[] _args;
        private readonly Stopwatch _stopwatch;
        private bool _finished;

        private Operation(string messageTemplate, object[] args)
        {
            _messageTemplate = messageTemplate;
            _args = args ?? Array.Empty<object>();
            _stopwatch = Stopwatch.StartNew();
        }

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        /// <summary>Starts timing an operation described by a Serilog message template.</summary>
        public static Operation Begin(string messageTemplate, params object[] args)
        {
            return new Operation(messageTemplate, args);
        }

        /// <summary>Logs the operation as completed with its elapsed time.</summary>
        public void Complete()
        {
            Finish(null, "completed");
        }

        /// <summary>Logs the operation as failed with the exception and its elapsed time.</summary>
        public void SetException(Exception exception)
        {
            Finish(exception, "failed");
        }

        /// <summary>An operation neither completed nor failed is logged as abandoned.</summary>
        public void Dispose()
        {
            Finish(null, "abandoned");
        }

        private void Finish(Exception exception, string outcome)
        {
            if (_finished)
            {
                return;
            }

            _finished = true;
            _stopwatch.Stop();
            object[] args = _args.Concat(new object[] { outcome, _stopwatch.Elapsed.TotalMilliseconds }).ToArray();
            string template = _messageTemplate + " {Outcome} in {Elapsed:0.0} ms";
            if (outcome == "completed")
            {
                Log.Information(template, args);
            }
            else
            {
                Log.Warning(exception, template, args);
            }
        }
    }
}
