/*
 * Connects the DeviceActions.MoveCounterClockwise command name, which Commands binds to the Left
 * arrow key, to a command container whose only dependency is the command manager.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;

    /// <summary>
    /// Handles turntable turning counter clock wise.
    /// </summary>
    internal class DeviceActionsMoveCounterClockwiseCommandContainer : CommandContainerBase
    {
        public DeviceActionsMoveCounterClockwiseCommandContainer(ICommandManager commandManager) 
            : base(Commands.DeviceActions.MoveCounterClockwise, commandManager)
        {
        }

        /// <inheritdoc />
        protected override void Execute(object? parameter)
        {
        }
    }
}
