using System;
using System.Collections.Generic;
using Catel.Data;
using Catel.Reflection;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    /// <summary>
    /// NOTE: Catel.Fody has been added to the project to provide automatic PropertyChanged supports
    /// </summary>
    public class Video : ProjectContentBase
    {
        /// <summary>
        /// Video content accepts no export profiles.
        /// </summary>
        public override IReadOnlyCollection<Type> AcceptableExportProfileTypes => Array.Empty<Type>();
    }
}
