/*
 * View model for a dockable document that shows one project. Its title is read through from the
 * project, and its close command passes the project to the application's shared close-project
 * command.
 */
using System.Windows.Input;
using Catel.Data;
using Catel.MVVM;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

internal sealed class ProjectDockableDocumentViewModel : ViewModelBase
{
    private readonly ICommandManager _commandManager;

    public ProjectDockableDocumentViewModel(Project project, ICommandManager commandManager)
    {
        Project = project;
        _commandManager = commandManager;

        Close = new Command(ExecuteCloseProject);
    }

    private void ExecuteCloseProject()
    {
        // The shared command is looked up on each execution and receives the project as its
        // parameter.
        _commandManager.GetCommand("Application.CloseProject").Execute(Project);
    }

    public override string Title => Project.Title;

    public Project Project { get; }

    public ICommand Close { get; }

    protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Title is derived from Project, so a Project change must also notify Title.
        if (e.PropertyName.Equals(nameof(Project)))
        {
            RaisePropertyChanged(nameof(Title));
        }
    }
}
