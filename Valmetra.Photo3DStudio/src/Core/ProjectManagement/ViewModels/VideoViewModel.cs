/*
 * Wraps a Video model for a view and adds no behaviour of its own. Initialization and closing
 * defer to the Catel base class, and the title is a fixed string.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Catel.MVVM;
using System.Threading.Tasks;

namespace  Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

public class VideoViewModel : ViewModelBase
{
    #region Constructors
    public VideoViewModel(Video model)
    {
        Model = model;
    }
    #endregion

    #region Properties

    public override string Title => "View model title";

    /// <summary>
    /// With IEditableObject support off, Catel does not call BeginEdit, CancelEdit or EndEdit on
    /// the video.
    /// </summary>
    [Model(SupportIEditableObject = false)]
    public Video Model { get; set; }
    #endregion

    #region Methods
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
    }

    protected override async Task CloseAsync()
    {
        await base.CloseAsync();
    }
    #endregion
}
