/*
 * Holds whether the ribbon backstage is open and raises IsBackstageOpenChanged each time that
 * state actually changes.
 */
namespace Valmetra.Photo3DStudio.Services
{
    using Interfaces;
    using Valmetra.Photo3DStudio.Common;

    internal class RibbonBackstageControlService : IRibbonBackstageControlService
    {
        private bool _isBackstageOpen;

        public event TypedEventHandler<IRibbonBackstageControlService> IsBackstageOpenChanged;

        public bool IsBackstageOpen
        {
            get => _isBackstageOpen;
            set
            {
                // Setting the current value again raises no event.
                if (_isBackstageOpen == value)
                {
                    return;
                }

                _isBackstageOpen = value;

                // The event carries no value, so handlers read IsBackstageOpen from the sender.
                IsBackstageOpenChanged?.Invoke(this);
            }
        }
    }
}
