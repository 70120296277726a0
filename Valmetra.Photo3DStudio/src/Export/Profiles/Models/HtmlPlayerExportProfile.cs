/*
 * Holds the settings for exporting a photo set as an HTML player: the output folder choice,
 * resolution, zoom steps, playback behaviour and JPEG quality. Each setting is registered once as
 * a static PropertyData, and its value lives in the inherited property store that GetValue and
 * SetValue read and write, not in a field of this class. The constructor fills in the defaults
 * through the same setters, so a new profile starts with those values in the store.
 */
using Catel.Data;
using System.Collections.Generic;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class HtmlPlayerExportProfile : ExportProfileBase
    {
        /// <summary>
        /// The name passed to each registration comes from nameof on the matching property, so
        /// renaming a property keeps the registration and the accessor on the same key.
        /// </summary>
        public static readonly PropertyData ShouldCreateSubdirectoryProperty = RegisterProperty(nameof(ShouldCreateSubdirectory), typeof(SubdirectoryCreationOption));
        public static readonly PropertyData PreloaderTextProperty = RegisterProperty(nameof(PreloaderText), typeof(string));
        public static readonly PropertyData ResolutionXProperty = RegisterProperty(nameof(ResolutionX), typeof(int));
        public static readonly PropertyData ResolutionYProperty = RegisterProperty(nameof(ResolutionY), typeof(int));
        public static readonly PropertyData IsCustomResolutionProperty = RegisterProperty(nameof(IsCustomResolution), typeof(bool));
        /// <summary>
        /// Typed as IReadOnlyCollection so callers receive the zoom steps without add or remove
        /// members; changing them means assigning a whole new collection.
        /// </summary>
        public static readonly PropertyData ZoomLevelsProperty = RegisterProperty(nameof(ZoomLevels), typeof(IReadOnlyCollection<int>));
        public static readonly PropertyData AutoLoadProperty = RegisterProperty(nameof(AutoLoad), typeof(bool));
        public static readonly PropertyData AutoPlayProperty = RegisterProperty(nameof(AutoPlay), typeof(bool));
        public static readonly PropertyData PlayOnClickProperty = RegisterProperty(nameof(PlayOnClick), typeof(bool));
        public static readonly PropertyData ReverseProperty = RegisterProperty(nameof(Reverse), typeof(bool));
        public static readonly PropertyData RotationSpeedProperty = RegisterProperty(nameof(RotationSpeed), typeof(int));
        public static readonly PropertyData JpegQualityProperty = RegisterProperty(nameof(JpegQuality), typeof(int));

        #region Constructors
        /// <summary>
        /// PreloaderText is the one registered setting left unassigned here, so it keeps whatever
        /// default its registration gives.
        /// </summary>
        public HtmlPlayerExportProfile()
        {
            ShouldCreateSubdirectory = SubdirectoryCreationOption.DontCreate;
            AutoLoad = true;
            AutoPlay = false;
            PlayOnClick = true;
            Reverse = false;
            RotationSpeed = 5;

            JpegQuality = 95;
            // The default array holds three zoom steps in rising order; it is stored as the
            // collection itself through the read-only interface.
            ZoomLevels = new[] { 20, 100, 200 };

            // The 1200 by 800 defaults are stored together with IsCustomResolution set to false,
            // so the size fields hold values even while the custom flag is off.
            ResolutionX = 1200;
            ResolutionY = 800;
            IsCustomResolution = false;
        }
        #endregion

        #region Properties
        public SubdirectoryCreationOption ShouldCreateSubdirectory
        {
            get => GetValue<SubdirectoryCreationOption>(ShouldCreateSubdirectoryProperty);
            set => SetValue(ShouldCreateSubdirectoryProperty, value);
        }
        public string PreloaderText
        {
            get { return GetValue<string>(PreloaderTextProperty); }
            set { SetValue(PreloaderTextProperty, value); }
        }

        public int ResolutionX
        {
            get { return GetValue<int>(ResolutionXProperty); }
            set { SetValue(ResolutionXProperty, value); }
        }

        public int ResolutionY
        {
            get { return GetValue<int>(ResolutionYProperty); }
            set { SetValue(ResolutionYProperty, value); }
        }

        public bool IsCustomResolution
        {
            get { return GetValue<bool>(IsCustomResolutionProperty); }
            set { SetValue(IsCustomResolutionProperty, value); }
        }

        /// <summary>
        /// The setter stores the reference it is given, so a new collection replaces the old one
        /// rather than being merged with it.
        /// </summary>
        public IReadOnlyCollection<int> ZoomLevels
        {
            get { return GetValue<IReadOnlyCollection<int>>(ZoomLevelsProperty); }
            set { SetValue(ZoomLevelsProperty, value); }
        }

        public bool AutoLoad
        {
            get { return GetValue<bool>(AutoLoadProperty); }
            set { SetValue(AutoLoadProperty, value); }
        }

        public bool AutoPlay
        {
            get { return GetValue<bool>(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool PlayOnClick
        {
            get { return GetValue<bool>(PlayOnClickProperty); }
            set { SetValue(PlayOnClickProperty, value); }
        }

        public bool Reverse
        {
            get { return GetValue<bool>(ReverseProperty); }
            set { SetValue(ReverseProperty, value); }
        }

        public int RotationSpeed
        {
            get { return GetValue<int>(RotationSpeedProperty); }
            set { SetValue(RotationSpeedProperty, value); }
        }

        /// <summary>
        /// Defaults to 95 in the constructor; the setter stores any int, with no range check here.
        /// </summary>
        public int JpegQuality
        {
            get { return GetValue<int>(JpegQualityProperty); }
            set { SetValue(JpegQualityProperty, value); }
        }
        #endregion
    }
}
