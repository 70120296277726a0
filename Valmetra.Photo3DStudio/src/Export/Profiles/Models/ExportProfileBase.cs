namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    using System;
    using Catel.Data;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.ViewModels;

    /// <summary>
    /// Shared export settings, including how exported image names are produced from a DotLiquid
    /// template.
    /// </summary>
    public abstract class ExportProfileBase : SavableModelBase<ExportProfileBase>
    {
        /// <summary>
        /// Register the RootDirectoryPath property so it is known in the class.
        /// </summary>
        public static readonly PropertyData RootDirectoryPathProperty = RegisterProperty(nameof(RootDirectoryPath), typeof(string));

        /// <summary>
        /// Register the ImageNameTemplate property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ImageNameTemplateProperty = RegisterProperty(nameof(ImageNameTemplate), typeof(string));
        
        /// <summary>
        /// Register the IsUsingImageNameTemplate property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsUsingImageNameTemplateProperty = RegisterProperty(nameof(IsUsingImageNameTemplate), typeof(bool));

        /// <summary>
        /// Register the ImageName property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ImageNameProperty = RegisterProperty(nameof(ImageName), typeof(string));

        /// <summary>
        /// Register the NameConflictHandlingStrategy property so it is known in the class.
        /// </summary>
        public static readonly PropertyData NameConflictHandlingStrategyProperty = RegisterProperty(nameof(NameConflictHandlingStrategy), typeof(ExportNameConflictHandlingStrategy));

        /// <summary>
        /// The filters must be registered before any template is parsed. A static constructor does
        /// this once per process.
        /// </summary>
        static ExportProfileBase()
        {
            DotLiquid.Template.RegisterFilter(typeof(DotLiquidFilters));
        }

        /// <summary>
        /// By default names come from the template and equal the product code. ImageName holds the
        /// fixed name used when templating is off.
        /// </summary>
        protected ExportProfileBase()
        {
            ImageNameTemplate = "{{ ProductCode }}";
            ImageName = "img3d_00";
            IsUsingImageNameTemplate = true;
            NameConflictHandlingStrategy = ExportNameConflictHandlingStrategy.AskConfirmation;
        }

        public string RootDirectoryPath
        {
            get { return GetValue<string>(RootDirectoryPathProperty); }
            set { SetValue(RootDirectoryPathProperty, value); }
        }

        public string ImageNameTemplate
        {
            get { return GetValue<string>(ImageNameTemplateProperty); }
            set { SetValue(ImageNameTemplateProperty, value); }
        }

        public bool IsUsingImageNameTemplate
        {
            get { return GetValue<bool>(IsUsingImageNameTemplateProperty); }
            set { SetValue(IsUsingImageNameTemplateProperty, value); }
        }

        public string ImageName
        {
            get { return GetValue<string>(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }

        public ExportNameConflictHandlingStrategy NameConflictHandlingStrategy
        {
            get { return GetValue<ExportNameConflictHandlingStrategy>(NameConflictHandlingStrategyProperty); }
            set { SetValue(NameConflictHandlingStrategyProperty, value); }
        }

        /// <summary>
        /// Get the actual image file name with the template applied, unless <see cref="IsUsingImageNameTemplate"/> is
        /// <see langword="false"/>, in which case <see cref="ImageName"/> is returned.
        /// </summary>
        /// <returns>Image file name with <see cref="ImageNameTemplate"/> applied.</returns>
        public string GetImageNameWithAppliedTemplate(ExportImageNameTemplateModel templateModel)
        {
            if (!IsUsingImageNameTemplate)
                return ImageName;

            // Any parse or render failure, such as bad template syntax, yields an empty name
            // rather than an exception. Callers must handle an empty result.
            try
            {
                var liquidTemplate = DotLiquid.Template.Parse(ImageNameTemplate);

                // Hash.FromAnonymousObject exposes the model's public properties by name, so the
                // template refers to them as written, for example ProductCode.
                return liquidTemplate.Render(DotLiquid.Hash.FromAnonymousObject(templateModel));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies the template to the file name. If <see cref="IsUsingImageNameTemplate"/> is <see langword="false" />, an
        /// <see cref="InvalidOperationException"/> exception is thrown.
        /// </summary>
        /// <exception cref="InvalidOperationException">Templating is not being used, so there is no template to apply.</exception>
        public void ApplyTemplate(ExportImageNameTemplateModel templateModel)
        {
            // Without a template there is nothing to apply, and the manual ImageName must not be
            // overwritten.
            if (!IsUsingImageNameTemplate)
                throw new InvalidOperationException("Unable to apply template when IsUsingImageNameTemplate is false.");

            // Overwrites ImageName with the rendered result. If rendering fails, this stores an
            // empty name.
            ImageName = GetImageNameWithAppliedTemplate(templateModel);
        }
    }
}
