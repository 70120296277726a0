// Stand-in for Orc.ProjectManagement's IProject (the package is not served).
namespace Orc.ProjectManagement
{
    /// <summary>A project known to the project manager by its location.</summary>
    public interface IProject
    {
        string Location { get; }

        string Title { get; }
    }
}
