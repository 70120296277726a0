namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System;
  using System.Threading.Tasks;

  using Common;

  /// <summary>
  /// A disposable command whose status is raised through StatusChanged, with awaitable points for
  /// entering processing and for finishing.
  /// </summary>
  public interface ITurntableCommand : IDisposable
  {
    event TypedEventHandler<ITurntableCommand, TurntableCommandStatus> StatusChanged;

    TurntableCommandStatus Status { get; }

    Task WaitEnterProcessingStateAsync();

    Task WaitFinishAsync();
  }
}
