using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Orc.ProjectManagement;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Core.Models
{
    /// <summary>
    ///     Application scope model to share data between multiple views and view models.
    /// </summary>
    public sealed class ApplicationModel
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationModel" /> class.
        /// </summary>
        public ApplicationModel(IProjectManager projectManager)
        {
            // Takes a snapshot of the projects already open when this model is built; later
            // changes arrive only through the two event handlers.
            OpenedProjects = new ObservableCollection<Project>(projectManager.Projects.Cast<Project>());

            projectManager.ProjectLoadedAsync += OnProjectLoaded;
            projectManager.ProjectClosingAsync += OnProjectClosing;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the opened projects.
        /// </summary>
        public ObservableCollection<Project> OpenedProjects { get; set; }
        #endregion

        #region Methods

        private Task OnProjectLoaded(object sender, ProjectEventArgs e)
        {
            // Casting to Project throws if the manager ever loads an IProject of another type.
            OpenedProjects.Add((Project) e.Project);

            return Task.CompletedTask;
        }

        private Task OnProjectClosing(object sender, ProjectCancelEventArgs e)
        {
            // Removal happens while the project is closing, before closing is known to succeed, so
            // a cancelled close would still drop it from this list.
            OpenedProjects.Remove((Project) e.Project);

            return Task.CompletedTask;
        }
        #endregion
    }
}
