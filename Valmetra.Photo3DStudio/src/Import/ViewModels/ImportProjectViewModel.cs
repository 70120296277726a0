/*
 * View model exposing only a fixed Title string, with no other state.
 */
using Catel.MVVM;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Import.ViewModels
{
    public class ImportProjectViewModel : ViewModelBase
    {
        public override string Title => "View model title";
    }
}
