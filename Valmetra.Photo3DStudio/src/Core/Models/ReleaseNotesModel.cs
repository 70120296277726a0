using System;
using System.Collections.Generic;
using Catel.Data;
using Valmetra.Photo3DStudio.Activation.Common;

namespace Valmetra.Photo3DStudio.Core.Models
{
    public class ReleaseNotesModel : ModelBase
    {
        /// <summary>
        /// The releases collection is kept as given; null is passed through unchanged.
        /// </summary>
        public ReleaseNotesModel(IReadOnlyCollection<ReleaseInfo> releases)
        {
            Releases = releases;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>The property value.</value>
        public IReadOnlyCollection<ReleaseInfo> Releases
        {
            get { return GetValue<IReadOnlyCollection<ReleaseInfo>>(ReleasesProperty); }
            // The private setter means the list is fixed at construction.
            private set { SetValue(ReleasesProperty, value, true); }
        }

        /// <summary>
        /// Register the Releases property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ReleasesProperty = RegisterProperty(nameof(Releases), typeof(IReadOnlyCollection<ReleaseInfo>), null, null, true, true);
    }
}
