// Stand-in for Orc.ProjectManagement's event arguments (the package is not served).
using System;
using Catel.Data;

namespace Orc.ProjectManagement
{
    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(IProject project)
            : this(project?.Location, project)
        {
        }

        public ProjectEventArgs(string location, IProject project = null)
        {
            Location = location;
            Project = project;
        }

        public string Location { get; }

        public IProject Project { get; }
    }

    /// <summary>A project event that a handler can cancel.</summary>
    public class ProjectCancelEventArgs : ProjectEventArgs
    {
        public ProjectCancelEventArgs(IProject project)
            : base(project)
        {
        }

        public bool Cancel { get; set; }
    }

    /// <summary>Loading or activating the project at <see cref="ProjectEventArgs.Location"/> failed.</summary>
    public class ProjectErrorEventArgs : ProjectEventArgs
    {
        public ProjectErrorEventArgs(string location, Exception exception = null, IValidationContext validationContext = null)
            : base(location)
        {
            Exception = exception;
            ValidationContext = validationContext;
        }

        public Exception Exception { get; }

        public IValidationContext ValidationContext { get; }
    }

    /// <summary>The active project changed from <see cref="OldProject"/> to <see cref="NewProject"/>.</summary>
    public class ProjectUpdatedEventArgs : EventArgs
    {
        public ProjectUpdatedEventArgs(IProject oldProject, IProject newProject)
        {
            OldProject = oldProject;
            NewProject = newProject;
        }

        public IProject OldProject { get; }

        public IProject NewProject { get; }
    }

    /// <summary>The active project is about to change; a handler can cancel it.</summary>
    public class ProjectUpdatingCancelEventArgs : ProjectUpdatedEventArgs
    {
        public ProjectUpdatingCancelEventArgs(IProject oldProject, IProject newProject)
            : base(oldProject, newProject)
        {
        }

        public bool Cancel { get; set; }
    }
}
