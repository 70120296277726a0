namespace Valmetra.Photo3DStudio.TurntableControl
{
  using System;
  using System.Diagnostics;
  using System.Threading;
  using System.Threading.Tasks;

  using Common.Extensions;

  using Extensions;

  using Interfaces;

  using Serilog;

  /// <summary>
  /// Base for tracked device commands: subclasses set Status, and the base turns that into waitable
  /// events, a StatusChanged notification and a log entry.
  /// </summary>
  public abstract class TurntableCommandBase : ITurntableCommand
  {
    private readonly ManualResetEventSlim _enteringProcessingEvent;

    private readonly ManualResetEventSlim _finishEvent;

    private TurntableCommandStatus _status;

    protected TurntableCommandBase()
    {
      this._status = TurntableCommandStatus.NotRun;
      this._enteringProcessingEvent = new ManualResetEventSlim(false);
      this._finishEvent = new ManualResetEventSlim(false);

      // Started at construction, so the elapsed time includes any wait before Processing is set.
      this.RunningTimeStopwatch = Stopwatch.StartNew();
    }

    public event Common.TypedEventHandler<ITurntableCommand, TurntableCommandStatus> StatusChanged;

    public Stopwatch RunningTimeStopwatch { get; }

    public TurntableCommandStatus Status
    {
      get
      {
        return this._status;
      }

      protected set
      {
        this._status = value;

        // Processing releases only the enter-processing waiters; any state that counts as finished
        // releases both the enter-processing and the finish waiters. Neither event is ever reset, so a later status change
        // cannot re-block waiters.
        if (value == TurntableCommandStatus.Processing)
        {
          this._enteringProcessingEvent.Set();
        }
        else if (this.IsFinished())
        {
          this._enteringProcessingEvent.Set();
          this._finishEvent.Set();
        }

        // Raised after the events are set, so a handler that awaits the command does not block on
        // itself.
        this.StatusChanged?.Invoke(this, value);

        Log.Information("Command {Command} status changed to {Status}", this, this._status);
      }
    }

    public void Dispose()
    {
      this._enteringProcessingEvent?.Dispose();
      this._finishEvent?.Dispose();
    }

    public async Task WaitEnterProcessingStateAsync()
    {
      // ThrowIfFailed runs after the wait, so a command that goes straight to Failed or Aborted
      // without entering Processing releases this wait and throws here.
      await this._enteringProcessingEvent.WaitHandle.AsTask().ConfigureAwait(false);
      this.ThrowIfFailed();
    }

    public async Task WaitFinishAsync()
    {
      // Canceled counts as finished but does not throw here; only Failed and Aborted do.
      await this._finishEvent.WaitHandle.AsTask().ConfigureAwait(false);
      this.ThrowIfFailed();
    }
  }
}
