using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Catel.Data;

using OpenCvSharp;

using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    /// <summary>
    /// One step of a project's filter list, saved with the project. A filter either changes the
    /// pixels of every image (ProcessFilter, run through ApplyInPlace when previews and exports
    /// are made from the originals) or acts once on the whole project (ProjectWideActionAsync,
    /// reverted by UndoAsync).
    /// </summary>
    public abstract class FilterBase : ModelBase
    {
        /// <summary>
        /// True when the filter has settings to edit before it is applied.
        /// </summary>
        public abstract bool HasSettings { get; }

        /// <summary>
        /// True when the filter changes the pixels, so the previews must be made again.
        /// </summary>
        public abstract bool AffectsImages { get; }

        /// <summary>
        /// A filter that leaves the pixels alone acts on the frames' order instead.
        /// </summary>
        public bool AffectsOrder => !AffectsImages;

        public abstract IEnumerable<MatType> SupportedMatTypes { get; }

        protected abstract void ProcessFilter(Mat src, Mat dst);

        /// <summary>
        /// Runs the filter on the image itself. Filters that leave the pixels alone do nothing.
        /// </summary>
        public void ApplyInPlace(Mat mat)
        {
            if (!AffectsImages)
            {
                return;
            }

            if (!SupportedMatTypes.Contains(mat.Type()))
            {
                throw new NotSupportedException($"{GetType().Name} does not support images of type {mat.Type()}");
            }

            ProcessFilter(mat, mat);
        }

        /// <summary>
        /// False when the settings chosen in the editor can't be applied.
        /// </summary>
        public virtual bool ValidateSettings()
        {
            return true;
        }

        public virtual ValueTask ProjectWideActionAsync(Project project)
        {
            return default;
        }

        public virtual ValueTask UndoAsync(Project project)
        {
            return default;
        }
    }
}
