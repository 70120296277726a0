/*
 * Contract for handling preview key down and key up events, returning a bool per event.
 */
using System.Windows.Input;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IKeyboardControlService
    {
        bool HandlePreviewKeyDown(KeyEventArgs keyEventArgs);

        bool HandlePreviewKeyUp(KeyEventArgs keyEventArgs);
    }
}
