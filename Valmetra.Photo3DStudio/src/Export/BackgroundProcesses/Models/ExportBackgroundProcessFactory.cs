/*
 * Creates and starts the background export process for one export profile type, and lets callers
 * that only hold the base profile type start it too.
 */
using Catel.IoC;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    public class ExportBackgroundProcessFactory<TExportProfile, TProcess>
        : IExportBackgroundProcessFactory
        where TExportProfile : ExportProfileBase
        where TProcess : ExportBackgroundProcessBase<TExportProfile>
    {
        private readonly ITypeFactory _typeFactory;

        public ExportBackgroundProcessFactory(ITypeFactory typeFactory)
        {
            _typeFactory = typeFactory;
        }

        public BackgroundProcessBase StartNew(PhotoSet photoSet, TExportProfile profile)
        {
            // Catel's type factory passes photoSet and profile to the TProcess constructor and
            // fills its remaining parameters, such as services, from the container. The process is
            // started before it is returned.
            var process = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<TProcess>(photoSet, profile);
            process.Start();
            return process;
        }

        public BackgroundProcessBase StartNew(PhotoSet photoSet, ExportProfileBase profile)
        {
            // The cast throws InvalidCastException if the profile is not a TExportProfile.
            return StartNew(photoSet, (TExportProfile)profile);
        }
    }
}
