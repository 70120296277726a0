/*
 * Deep-copies a settings profile or a single settings group. It serializes the object into a
 * memory stream with the configured serializer and deserializes a new instance from that stream,
 * so the copy shares no mutable state with the source.
 */
namespace Valmetra.Photo3DStudio.Services
{
    using System.IO;
    using Catel.Data;
    using Catel.Runtime.Serialization;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;

    internal class ProjectSettingsSynchronizerService : IProjectSettingsSynchronizerService
    {
        private readonly ISerializer _serializer;
        private readonly ISerializationConfiguration _serializationConfiguration;

        public ProjectSettingsSynchronizerService(ISerializer serializer, ISerializationConfiguration serializationConfiguration)
        {
            _serializer = serializer;
            _serializationConfiguration = serializationConfiguration;
        }

        public ProjectSettingsProfile CloneSettingsProfile(ProjectSettingsProfile settings)
        {
            using var memoryStream = new MemoryStream();

            settings.Save(memoryStream, _serializer, _serializationConfiguration);

            memoryStream.Flush();
            // Rewinds the stream so Load reads from the beginning. Otherwise it would start at the
            // end of the written data.
            memoryStream.Position = 0;

            // Load builds a new object graph, so later edits to the clone do not reach the
            // original profile.
            return SavableModelBase<ProjectSettingsProfile>.Load(memoryStream, _serializer, _serializationConfiguration);
        }

        public TProjectSettingsGroup CloneSettingsGroup<TProjectSettingsGroup>(TProjectSettingsGroup group)
            where TProjectSettingsGroup : ProjectSettingsGroupBase
        {
            using var memoryStream = new MemoryStream();

            group.Save(memoryStream, _serializer, _serializationConfiguration);

            memoryStream.Flush();
            memoryStream.Position = 0;

            // The group is loaded through the base-type loader and cast to the requested type. If
            // the loaded object is not a TProjectSettingsGroup, the cast throws
            // InvalidCastException.
            return (TProjectSettingsGroup) SavableModelBase<ProjectSettingsGroupBase>.Load(memoryStream, _serializer, _serializationConfiguration);
        }
    }
}
