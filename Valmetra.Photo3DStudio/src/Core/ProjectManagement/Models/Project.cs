using System;
using System.Collections.ObjectModel;
using Catel.Data;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Orc.ProjectManagement;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    /// <summary>
    /// NOTE: Catel.Fody has been added to the project to provide automatic PropertyChanged supports
    /// </summary>
    public class Project : SavableModelBase<Project>, IProject
    {
        /// <summary>
        /// Catel needs each registered name to equal its property name for GetValue and SetValue to
        /// resolve.
        /// </summary>
        public static readonly PropertyData ProjectContentProperty = RegisterProperty(nameof(ProjectContent), typeof(ProjectContentBase), null);
        public static readonly PropertyData SettingsProperty = RegisterProperty(nameof(Settings), typeof(ProjectSettingsProfile), null);
        public static readonly PropertyData ProductCodeProperty = RegisterProperty(nameof(ProductCode), typeof(string), null);
        public static readonly PropertyData ImageFiltersProperty = RegisterProperty(nameof(ImageFilters), typeof(ObservableCollection<FilterBase>), null);
        public static readonly PropertyData LocationProperty = RegisterProperty(nameof(Location), typeof(string), null);
        public static readonly PropertyData IdProperty = RegisterProperty(nameof(Id), typeof(int), null);
        public static readonly PropertyData TitleProperty = RegisterProperty(nameof(Title), typeof(string), null);
        public static readonly PropertyData CreatedOnProperty = RegisterProperty(nameof(CreatedOn), typeof(DateTime), null);

        /// <summary>
        /// Gets or sets the project content.
        /// </summary>
        public ProjectContentBase ProjectContent
        {
            get { return GetValue<ProjectContentBase>(ProjectContentProperty); }
            set { SetValue(ProjectContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project settings.
        /// </summary>
        public ProjectSettingsProfile Settings
        {
            get { return GetValue<ProjectSettingsProfile>(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the product code (if applicable).
        /// </summary>
        public string ProductCode
        {
            get { return GetValue<string>(ProductCodeProperty); }
            set { SetValue(ProductCodeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project's image filters.
        /// </summary>
        public ObservableCollection<FilterBase> ImageFilters
        {
            get { return GetValue<ObservableCollection<FilterBase>>(ImageFiltersProperty); }
            set { SetValue(ImageFiltersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project location.
        /// </summary>
        public string Location
        {
            get { return GetValue<string>(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public int Id
        {
            get { return GetValue<int>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project title.
        /// </summary>
        public string Title
        {
            get { return GetValue<string>(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        public DateTime CreatedOn
        {
            get { return GetValue<DateTime>(CreatedOnProperty); }
            set { SetValue(CreatedOnProperty, value); }
        }

        /// <summary>
        /// Title can be null, which makes ToString return null.
        /// </summary>
        public override string ToString() => Title;

        /// <summary>
        /// Resets the SavableModelBase dirty flag, for example after the project has been saved.
        /// </summary>
        public void ClearIsDirty() => IsDirty = false;

        /// <summary>
        /// Forces the project dirty for changes the property system does not detect, such as edits
        /// inside a filter object.
        /// </summary>
        public void MarkAsDirty() => IsDirty = true;

        public Project()
        {
            // Starts with an empty collection so callers such as GetProcessedImageSize can
            // enumerate filters without a null check.
            ImageFilters = new ObservableCollection<FilterBase>();
            // Empty rather than null, so consumers can use ProductCode without a null check.
            ProductCode = String.Empty;
        }
    }
}
