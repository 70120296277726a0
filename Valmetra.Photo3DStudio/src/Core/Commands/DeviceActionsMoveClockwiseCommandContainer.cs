/*
 * Connects the DeviceActions.MoveClockwise command name, which Commands binds to the Right arrow
 * key, to a command container whose only dependency is the command manager.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;

    /// <summary>
    /// Handles turntable turning clock wise.
    /// </summary>
    internal class DeviceActionsMoveClockwiseCommandContainer : CommandContainerBase
    {
        public DeviceActionsMoveClockwiseCommandContainer(ICommandManager commandManager) 
            : base(Commands.DeviceActions.MoveClockwise, commandManager)
        {
        }

        /// <inheritdoc />
        protected override void Execute(object? parameter)
        {
        }
    }
}
