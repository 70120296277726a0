// Stand-in for Orchestra's keyboard mappings view model (the package is not served): the
// registered commands with their key gestures, as the command manager holds them.
using System.Collections.Generic;
using System.Linq;
using Catel.MVVM;

namespace Orchestra.ViewModels
{
    public class KeyboardMappingsCustomizationViewModel : ViewModelBase
    {
        public KeyboardMappingsCustomizationViewModel(ICommandManager commandManager)
        {
            Title = "Keyboard mappings";
            Mappings = commandManager.GetCommands()
                .OrderBy(commandName => commandName)
                .Select(commandName => new KeyboardMapping(commandName, commandManager.GetInputGesture(commandName)?.ToString() ?? string.Empty))
                .ToList();
        }

        public IReadOnlyList<KeyboardMapping> Mappings { get; }
    }

    public class KeyboardMapping
    {
        public KeyboardMapping(string commandName, string inputGesture)
        {
            CommandName = commandName;
            InputGesture = inputGesture;
        }

        public string CommandName { get; }

        public string InputGesture { get; }
    }
}
