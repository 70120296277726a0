/*
 * Contract holding whether the ribbon backstage is open, with an event raised for changes to it.
 */
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IRibbonBackstageControlService
    {
        event TypedEventHandler<IRibbonBackstageControlService> IsBackstageOpenChanged;

        bool IsBackstageOpen { get; set; }
    }
}
