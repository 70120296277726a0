/*
 * Represents one resolution choice, either a fixed size or a custom one, whose width and height
 * stay tied to the aspect ratio fixed at construction. Edits to ResolutionX or ResolutionY reach
 * Catel property-change callbacks, which recompute the other side while IsPreservingAspectRatio is
 * true. A shared flag stops the two callbacks from triggering each other, and turning preservation
 * on resyncs the smaller side from the larger.
 */
using System;
using System.Text;
using Catel.Data;
using Catel.Services;
using Valmetra.Photo3DStudio.Localization.ViewModels;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    public class ResolutionPickerEntryViewModel : LocalizedViewModelBase
    {
        private bool _isChangingCustomResolution;

        public ResolutionPickerEntryViewModel(bool isCustom, int resolutionX, int resolutionY, ILanguageService languageService) : base(languageService)
        {
            IsCustom = isCustom;

            // A zero height is raised to 1 so the ratio division cannot divide by zero; 800x0
            // gives ratio 800 and stored height 1.
            if (resolutionY == 0)
            {
                resolutionY = 1;
            }

            // The ratio is never updated afterwards, so later edits always scale to this shape;
            // 1920x1080 gives about 1.778.
            AspectRatio = (double) resolutionX / resolutionY;
            ResolutionX = resolutionX;
            ResolutionY = resolutionY;
            // Set last: while it is still false, the two assignments above recompute nothing, and
            // switching it on then runs OnIsPreservingAspectRatioChanged.
            IsPreservingAspectRatio = true;
        }

        /// <summary>
        /// Custom entries show the localized word instead of their size, and ToString returns this
        /// same text.
        /// </summary>
        public override string Title => IsCustom ? LanguageService.GetString("Custom") : $"{ResolutionX}x{ResolutionY}";

        public bool IsCustom { get; }

        public double AspectRatio { get; }

        /// <summary>
        /// Register the IsPreservingAspectRatio property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsPreservingAspectRatioProperty = RegisterProperty<bool>(
            nameof(IsPreservingAspectRatio), 
            typeof(bool),
            null, 
            (sender, e) => ((ResolutionPickerEntryViewModel) sender).OnIsPreservingAspectRatioChanged());

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public bool IsPreservingAspectRatio
        {
            get { return GetValue<bool>(IsPreservingAspectRatioProperty); }
            set { SetValue(IsPreservingAspectRatioProperty, value); }
        }

        /// <summary>
        /// Register the ResolutionX property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ResolutionXProperty = RegisterProperty<int>(
            nameof(ResolutionX),
            typeof(int),
            null,
            (sender, e) => ((ResolutionPickerEntryViewModel)sender).OnResolutionXChanged());

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public int ResolutionX
        {
            get { return GetValue<int>(ResolutionXProperty); }
            set { SetValue(ResolutionXProperty, value); }
        }

        /// <summary>
        /// Register the ResolutionY property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ResolutionYProperty = RegisterProperty<int>(
            nameof(ResolutionY),
            typeof(int),
            null,
            (sender, e) => ((ResolutionPickerEntryViewModel)sender).OnResolutionYChanged());

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public int ResolutionY
        {
            get { return GetValue<int>(ResolutionYProperty); }
            set { SetValue(ResolutionYProperty, value); }
        }

        public override string ToString()
        {
            return Title;
        }

        private void OnResolutionXChanged()
        {
            if (!IsPreservingAspectRatio)
            {
                return;
            }

            if (_isChangingCustomResolution)
            {
                return;
            }

            // Raised before assigning ResolutionY, whose callback would otherwise set ResolutionX
            // again and bounce between both. Convert.ToInt32 rounds half to even: width 1000 at
            // 16/9 gives 562.5, stored as 562.
            _isChangingCustomResolution = true;
            ResolutionY = Convert.ToInt32(ResolutionX / AspectRatio);
            _isChangingCustomResolution = false;
        }

        private void OnResolutionYChanged()
        {
            if (!IsPreservingAspectRatio)
            {
                return;
            }

            if (_isChangingCustomResolution)
            {
                return;
            }

            // Same guard in the other direction; height 1080 at about 1.778 gives width 1920.
            _isChangingCustomResolution = true;
            ResolutionX = Convert.ToInt32(ResolutionY * AspectRatio);
            _isChangingCustomResolution = false;
        }

        private void OnIsPreservingAspectRatioChanged()
        {
            // Clears the guard so the resync below cannot be skipped.
            _isChangingCustomResolution = false;

            if (!IsPreservingAspectRatio)
            {
                return;
            }

            // The larger side is kept and the smaller recomputed; on a tie ResolutionY is the
            // source.
            if (ResolutionX > ResolutionY)
                OnResolutionXChanged();
            else
                OnResolutionYChanged();
        }
    }
}
