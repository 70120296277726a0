// Stand-in for Orc.ProjectManagement's reader, writer, validator, initializer and configuration
// contracts (the package is not served); the program registers its own implementations.
using System.Collections.Generic;
using System.Threading.Tasks;
using Catel.Data;

namespace Orc.ProjectManagement
{
    /// <summary>Gives the locations loaded when the project manager initializes.</summary>
    public interface IProjectInitializer
    {
        Task<IEnumerable<string>> GetInitialLocationsAsync();
    }

    public interface IProjectReader
    {
        Task<IProject> ReadAsync(string location);
    }

    public abstract class ProjectReaderBase : IProjectReader
    {
        public Task<IProject> ReadAsync(string location) => ReadFromLocationAsync(location);

        protected abstract Task<IProject> ReadFromLocationAsync(string location);
    }

    public interface IProjectWriter
    {
        Task<bool> WriteAsync(IProject project, string location);
    }

    public abstract class ProjectWriterBase<TProject> : IProjectWriter
        where TProject : IProject
    {
        public Task<bool> WriteAsync(IProject project, string location) => WriteToLocationAsync((TProject)project, location);

        protected abstract Task<bool> WriteToLocationAsync(TProject project, string location);
    }

    /// <summary>Checks a location before it is read and the project read from it.</summary>
    public interface IProjectValidator
    {
        bool ValidateLocationOnRefresh { get; }

        bool ValidateProjectOnRefresh { get; }

        Task<bool> CanStartLoadingProjectAsync(string location);

        Task<IValidationContext> ValidateProjectBeforeLoadingAsync(string location);

        Task<IValidationContext> ValidateProjectAsync(IProject project);
    }

    public enum ProjectManagementType
    {
        SingleDocument,
        MultipleDocuments
    }

    public interface IProjectManagementConfigurationService
    {
        ProjectManagementType GetProjectManagementType();
    }

    /// <summary>Several projects open at once.</summary>
    public class MdiProjectManagementConfigurationService : IProjectManagementConfigurationService
    {
        public ProjectManagementType GetProjectManagementType() => ProjectManagementType.MultipleDocuments;
    }
}
