using System;
using System.Collections.Generic;
using Catel.Data;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    /// <summary>
    /// NOTE: Catel.Fody has been added to the project to provide automatic PropertyChanged supports
    /// </summary>
    public abstract class ProjectContentBase : SavableModelBase<ProjectContentBase>
    {
        /// <summary>
        /// Back-reference to the owning project, which content needs in order to reach
        /// project-level data.
        /// </summary>
        public static readonly PropertyData ProjectProperty = RegisterProperty(nameof(Project), typeof(Project), null);

        /// <summary>
        /// Gets the project.
        /// </summary>
        public Project Project
        {
            get { return GetValue<Project>(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        /// <summary>
        /// Each content kind states which export profile types apply to it; an empty collection
        /// means no profile applies.
        /// </summary>
        public abstract IReadOnlyCollection<Type> AcceptableExportProfileTypes { get; }
    }
}
