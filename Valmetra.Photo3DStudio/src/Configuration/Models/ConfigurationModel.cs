/*
 * Defines the application's settings as a tree of groups, all built on Catel's
 * ConfigurationGroupBase with registered properties. The root model creates one instance of each
 * nested group (application, performance, preview, project management, turntable and filters) and
 * also holds two file-import strings itself. Each property stores its value through
 * GetValue/SetValue on a static PropertyData, and the registered default is the value a property
 * has until storage supplies another. Two groups override loading: ApplicationConfiguration
 * corrects the stored SDK version and converts the preferred culture to and from its name, and
 * PerformanceConfiguration swaps in the machine's processor count as the fallback for parallelism.
 */
using Catel.Configuration;
using Catel.Data;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;


namespace Valmetra.Photo3DStudio.Configuration.Models
{
    /// <summary>
    /// Root settings object; the nested groups hang off it as properties, so code reaches a setting
    /// through its group, for example Performance.MaxDegreeOfParallelism.
    /// </summary>
    public class ConfigurationModel : ConfigurationGroupBase
    {
        /// <summary>
        /// Builds every group up front, so none of the group properties is null once the model
        /// exists; their setters are private, so outside code can change values inside a group but
        /// cannot swap the group itself.
        /// </summary>
        public ConfigurationModel() : base()
        {
            Application = new ApplicationConfiguration();
            Performance = new PerformanceConfiguration();
            Preview = new PreviewConfiguration();
            ProjectManagement = new ProjectManagementConfiguration();
            Turntable = new TurntableConfiguration();
            Filter = new FiltersConfiguration();
        }

        public ApplicationConfiguration Application
        {
            get => GetValue<ApplicationConfiguration>(ApplicationProperty);
            private set => SetValue(ApplicationProperty, value);
        }
        /// <summary>
        /// Registering with RegisterProperty ties the public property to a PropertyData; the
        /// optional third argument is the default value, and with no third argument (as here) the
        /// default is the type's default, null for a class.
        /// </summary>
        public static readonly PropertyData ApplicationProperty =
            RegisterProperty(nameof(Application), typeof(ApplicationConfiguration));


        public PerformanceConfiguration Performance
        {
            get => GetValue<PerformanceConfiguration>(PerformanceProperty);
            private set => SetValue(PerformanceProperty, value);
        }
        public static readonly PropertyData PerformanceProperty =
            RegisterProperty(nameof(Performance), typeof(PerformanceConfiguration));


        public PreviewConfiguration Preview
        {
            get => GetValue<PreviewConfiguration>(PreviewProperty);
            private set => SetValue(PreviewProperty, value);
        }
        public static readonly PropertyData PreviewProperty =
            RegisterProperty(nameof(Preview), typeof(PreviewConfiguration));


        public ProjectManagementConfiguration ProjectManagement
        {
            get => GetValue<ProjectManagementConfiguration>(ProjectManagementProperty);
            private set => SetValue(ProjectManagementProperty, value);
        }
        public static readonly PropertyData ProjectManagementProperty =
            RegisterProperty(nameof(ProjectManagement), typeof(ProjectManagementConfiguration));


        public TurntableConfiguration Turntable
        {
            get => GetValue<TurntableConfiguration>(TurntableProperty);
            private set => SetValue(TurntableProperty, value);
        }
        public static readonly PropertyData TurntableProperty =
            RegisterProperty(nameof(Turntable), typeof(TurntableConfiguration));

        public FiltersConfiguration Filter
        {
            get => GetValue<FiltersConfiguration>(FilterProperty);
            private set => SetValue(FilterProperty, value);
        }
        public static readonly PropertyData FilterProperty =
            RegisterProperty(nameof(Filter), typeof(FiltersConfiguration));

        /// <summary>
        /// The formats the import offers: the image formats it decodes and the video formats the
        /// import command recognises.
        /// </summary>
        [DefaultValue("jpg,jpeg,png,webp,avi,mp4")]
        public string CommaSeparatedVideoAndImageFormats
        {
            get => GetValue<string>(CommaSeparatedVideoAndImageFormatsProperty);
            set => SetValue(CommaSeparatedVideoAndImageFormatsProperty, value);
        }
        /// <summary>
        /// The registered default here is the same list as the DefaultValue attribute above; the
        /// whole list lives in one string, so callers split it on commas themselves.
        /// </summary>
        public static readonly PropertyData CommaSeparatedVideoAndImageFormatsProperty =
            RegisterProperty(nameof(CommaSeparatedVideoAndImageFormats), typeof(string), "jpg,jpeg,png,webp,avi,mp4");

        /// <summary>
        /// Regular expressions for the file name without extension, separated by ';'; their numbered
        /// groups are the frame numbers, e.g. "shoe_02_15" (row 2, column 15) or "IMG_0001".
        /// </summary>
        [DefaultValue(@"(\d+)\D+(\d+)$;(\d+)$")]
        public string FileNameFormatPatterns
        {
            get => GetValue<string>(FileNameFormatPatternsProperty);
            set => SetValue(FileNameFormatPatternsProperty, value);
        }
        public static readonly PropertyData FileNameFormatPatternsProperty =
            RegisterProperty(nameof(FileNameFormatPatterns), typeof(string), @"(\d+)\D+(\d+)$;(\d+)$");


        /// <summary>
        /// General application settings; its load and save overrides handle the SDK version and the
        /// culture specially and pass every other property to the base class.
        /// </summary>
        public class ApplicationConfiguration : ConfigurationGroupBase
        {
            /// <summary>
            /// These two are compile-time constants rather than registered properties, so they are
            /// never read from or written to configuration storage.
            /// </summary>
            public const string UpdatesUri = "https://releases.vendor.example";
            public const string ActivationServiceUrl = "https://activation.vendor.example";

            /// <summary>
            /// Order matters: LoadPropertyFromStorage falls back to the last entry, currently
            /// "13.13.41", when a stored version is not in this list.
            /// </summary>
            public static readonly string[] AllowedCanonEdsdkVersions =
            {
                "3.9",
                "13.13.0",
                "13.13.41",
            };

            /// <summary>
            /// Registered without a default, so its value comes from LoadPropertyFromStorage, which
            /// always supplies a CultureInfo built from a stored or derived name.
            /// </summary>
            public CultureInfo PreferredCulture
            {
                get => GetValue<CultureInfo>(PreferredCultureProperty);
                set => SetValue(PreferredCultureProperty, value);
            }
            public static readonly PropertyData PreferredCultureProperty =
                RegisterProperty(nameof(PreferredCulture), typeof(CultureInfo));


            [DefaultValue(0)]
            public int ImageNumber
            {
                get => GetValue<int>(ImageNumberProperty);
                set => SetValue(ImageNumberProperty, value);
            }
            public static readonly PropertyData ImageNumberProperty =
                RegisterProperty(nameof(ImageNumber), typeof(int), 0);


            [DefaultValue(0)]
            public int SingleFrameNumber
            {
                get => GetValue<int>(SingleFrameNumberProperty);
                set => SetValue(SingleFrameNumberProperty, value);
            }
            public static readonly PropertyData SingleFrameNumberProperty =
                RegisterProperty(nameof(SingleFrameNumber), typeof(int), 0);


            [DefaultValue(false)]
            public bool IsAutomaticUpdatesEnabled
            {
                get => GetValue<bool>(IsAutomaticUpdatesEnabledProperty);
                set => SetValue(IsAutomaticUpdatesEnabledProperty, value);
            }
            public static readonly PropertyData IsAutomaticUpdatesEnabledProperty =
                RegisterProperty(nameof(IsAutomaticUpdatesEnabled), typeof(bool), false);


            /// <summary>
            /// The default equals the last allowed version, so the default and the load-time
            /// fallback agree.
            /// </summary>
            [DefaultValue("13.13.41")]
            public string CanonEdsdkVersion
            {
                get => GetValue<string>(CanonEdsdkVersionProperty);
                set => SetValue(CanonEdsdkVersionProperty, value);
            }
            public static readonly PropertyData CanonEdsdkVersionProperty =
                RegisterProperty(nameof(CanonEdsdkVersion), typeof(string), "13.13.41");


            [DefaultValue(false)]
            public bool IsUsingLegacyCanonWrapper
            {
                get => GetValue<bool>(IsUsingLegacyCanonWrapperProperty);
                set => SetValue(IsUsingLegacyCanonWrapperProperty, value);
            }
            public static readonly PropertyData IsUsingLegacyCanonWrapperProperty =
                RegisterProperty(nameof(IsUsingLegacyCanonWrapper), typeof(bool), false);


            /// <summary>
            /// The property shares its name with its enum type; in the attribute and registration,
            /// CameraSaveMedia.Host still resolves to the enum member because the property and its
            /// type have the same name.
            /// </summary>
            [DefaultValue(CameraSaveMedia.Host)]
            public CameraSaveMedia CameraSaveMedia
            {
                get => GetValue<CameraSaveMedia>(CameraSaveMediaProperty);
                set => SetValue(CameraSaveMediaProperty, value);
            }
            public static readonly PropertyData CameraSaveMediaProperty =
                RegisterProperty(nameof(CameraSaveMedia), typeof(CameraSaveMedia), CameraSaveMedia.Host);


            [DefaultValue(true)]
            public bool IsAutomaticWiFiSetupWindowOpeningEnabled
            {
                get => GetValue<bool>(IsAutomaticWiFiSetupWindowOpeningEnabledProperty);
                set => SetValue(IsAutomaticWiFiSetupWindowOpeningEnabledProperty, value);
            }
            public static readonly PropertyData IsAutomaticWiFiSetupWindowOpeningEnabledProperty =
                RegisterProperty(nameof(IsAutomaticWiFiSetupWindowOpeningEnabled), typeof(bool), true);


            [DefaultValue(true)]
            public bool IsCameraDiscoveryEnabled
            {
                get => GetValue<bool>(IsCameraDiscoveryEnabledProperty);
                set => SetValue(IsCameraDiscoveryEnabledProperty, value);
            }
            public static readonly PropertyData IsCameraDiscoveryEnabledProperty =
                RegisterProperty(nameof(IsCameraDiscoveryEnabled), typeof(bool), true);


            /// <summary>
            /// Kept as one string rather than a collection; whatever reads it must parse the text,
            /// and the default is "[]".
            /// </summary>
            [DefaultValue("[]")]
            public string CameraOrdering
            {
                get => GetValue<string>(CameraOrderingProperty);
                set => SetValue(CameraOrderingProperty, value);
            }
            public static readonly PropertyData CameraOrderingProperty =
                RegisterProperty(nameof(CameraOrdering), typeof(string), "[]");


            /// <summary>
            /// Called once per registered property when the group is loaded; the switch picks out
            /// the two properties that need special handling.
            /// </summary>
            protected override void LoadPropertyFromStorage(
                IConfigurationService configurationService, 
                string configurationKey, 
                PropertyData propertyData)
            {
                switch (propertyData.Name)
                {
                    // The version is first read the normal way, then checked against the
                    // allow-list.
                    case nameof(CanonEdsdkVersion):
                        {
                            base.LoadPropertyFromStorage(
                                configurationService, 
                                configurationKey, 
                                propertyData);

                            // A value not in AllowedCanonEdsdkVersions, including a missing or
                            // null one, is replaced, so after loading the version is always one of
                            // the listed three; for example a stored "12.0" becomes "13.13.41".
                            if (!AllowedCanonEdsdkVersions.Contains(CanonEdsdkVersion))
                            {
                                CanonEdsdkVersion = AllowedCanonEdsdkVersions.Last();
                            }

                            break;
                        }

                    case nameof(PreferredCulture):
                        {
                            // Builds the fallback from the UI culture of the running system; only
                            // "en-US" and "ru-RU" are kept, so a system running "de-DE" falls back
                            // to "en-US".
                            var defaultValue = CultureInfo.CurrentUICulture.ToString();
                            if (defaultValue != "en-US" && defaultValue != "ru-RU")
                            {
                                defaultValue = "en-US";
                            }

                            // The stored value is read as the culture's name string; the derived
                            // default applies only when nothing is stored under this key.
                            var value = configurationService.GetRoamingValue<string>(
                                configurationKey,
                                defaultValue);

                            // Converts the name back into a CultureInfo; a stored name that .NET
                            // does not recognise makes the CultureInfo constructor throw
                            // CultureNotFoundException.
                            SetValue(propertyData, new CultureInfo(value));
                            // Returns directly because the value is already set and the base
                            // loader must not run for this property.
                            return;
                        }

                    // All other properties of the group load through the base class unchanged.
                    default:
                        {
                            base.LoadPropertyFromStorage(
                                configurationService, 
                                configurationKey, 
                                propertyData);
                            break;
                        }
                }
            }

            /// <summary>
            /// Mirror of the load override: the culture is written as its name string so that
            /// LoadPropertyFromStorage can rebuild it with new CultureInfo.
            /// </summary>
            protected override void SavePropertyToStorage(
                IConfigurationService configurationService, 
                string configurationKey, 
                PropertyData propertyData)
            {
                if (propertyData.Name == nameof(PreferredCulture))
                {
                    // For a CultureInfo, ToString gives the culture name, for example "ru-RU",
                    // which is exactly the form the loader reads back.
                    var value = GetValue<object>(propertyData);
                    configurationService.SetRoamingValue(configurationKey, value.ToString());
                }
                else
                {
                    base.SavePropertyToStorage(configurationService, configurationKey, propertyData);
                }
            }
        }


        /// <summary>
        /// Crop and watermark settings for image filters; all properties use the base class's
        /// normal loading and saving.
        /// </summary>
        public class FiltersConfiguration : ConfigurationGroupBase
        {
            /// <summary>
            /// The four crop values default to left 0, top 0, width 100 and height 100; their units
            /// are not set by this class.
            /// </summary>
            public int CropLeft
            {
                get => GetValue<int>(CropLeftProperty);
                set => SetValue(CropLeftProperty, value);
            }
            public static readonly PropertyData CropLeftProperty =
                RegisterProperty(nameof(CropLeft), typeof(int), 0);

            public int CropTop
            {
                get => GetValue<int>(CropTopProperty);
                set => SetValue(CropTopProperty, value);
            }
            public static readonly PropertyData CropTopProperty =
                RegisterProperty(nameof(CropTop), typeof(int), 0);

            public int CropWidth
            {
                get => GetValue<int>(CropWidthProperty);
                set => SetValue(CropWidthProperty, value);
            }
            public static readonly PropertyData CropWidthProperty =
                RegisterProperty(nameof(CropWidth), typeof(int), 100);

            public int CropHeight
            {
                get => GetValue<int>(CropHeightProperty);
                set => SetValue(CropHeightProperty, value);
            }
            public static readonly PropertyData CropHeightProperty =
                RegisterProperty(nameof(CropHeight), typeof(int), 100);

            /// <summary>
            /// The ratio parts default to 100 and 100, an equal 1:1 ratio; they are stored
            /// separately from the crop size.
            /// </summary>
            public int CropRatioW
            {
                get => GetValue<int>(CropRatioWProperty);
                set => SetValue(CropRatioWProperty, value);
            }
            public static readonly PropertyData CropRatioWProperty =
                RegisterProperty(nameof(CropRatioW), typeof(int), 100);

            public int CropRatioH
            {
                get => GetValue<int>(CropRatioHProperty);
                set => SetValue(CropRatioHProperty, value);
            }
            public static readonly PropertyData CropRatioHProperty =
                RegisterProperty(nameof(CropRatioH), typeof(int), 100);

            /// <summary>
            /// Off by default, so the crop rectangle is not tied to the ratio unless this is turned
            /// on.
            /// </summary>
            public bool CropShouldPreserveAspect
            {
                get => GetValue<bool>(CropShouldPreserveAspectProperty);
                set => SetValue(CropShouldPreserveAspectProperty, value);
            }
            public static readonly PropertyData CropShouldPreserveAspectProperty =
                RegisterProperty(nameof(CropShouldPreserveAspect), typeof(bool), false);

            /// <summary>
            /// Registered without a default, so the path is null until a value is set or loaded.
            /// </summary>
            public string WatermarkPath
            {
                get => GetValue<string>(WatermarkPathProperty);
                set => SetValue(WatermarkPathProperty, value);
            }
            public static readonly PropertyData WatermarkPathProperty =
                RegisterProperty(nameof(WatermarkPath), typeof(string));

            /// <summary>
            /// Same-named property and enum type again; WatermarkPosition.BottomRight here refers
            /// to the enum member.
            /// </summary>
            [DefaultValue(WatermarkPosition.BottomRight)]
            public WatermarkPosition WatermarkPosition
            {
                get => GetValue<WatermarkPosition>(WatermarkPositionProperty);
                set => SetValue(WatermarkPositionProperty, value);
            }
            public static readonly PropertyData WatermarkPositionProperty =
                RegisterProperty(nameof(WatermarkPosition), typeof(WatermarkPosition), WatermarkPosition.BottomRight);

            /// <summary>
            /// Stored as a double; the registration passes 0d so the default has the registered
            /// type double rather than int.
            /// </summary>
            [DefaultValue(0)]
            public double WatermarkPositionLeft
            {
                get => GetValue<double>(WatermarkPositionLeftProperty);
                set => SetValue(WatermarkPositionLeftProperty, value);
            }
            public static readonly PropertyData WatermarkPositionLeftProperty =
                RegisterProperty(nameof(WatermarkPositionLeft), typeof(double), 0d);

            [DefaultValue(0)]
            public double WatermarkPositionTop
            {
                get => GetValue<double>(WatermarkPositionTopProperty);
                set => SetValue(WatermarkPositionTopProperty, value);
            }
            public static readonly PropertyData WatermarkPositionTopProperty =
                RegisterProperty(nameof(WatermarkPositionTop), typeof(double), 0d);

            /// <summary>
            /// The scale defaults to 0.2 and the opacity below to 0.5; this class applies no range
            /// check to either.
            /// </summary>
            [DefaultValue(0.2)]
            public double WatermarkScale
            {
                get => GetValue<double>(WatermarkScaleProperty);
                set => SetValue(WatermarkScaleProperty, value);
            }
            public static readonly PropertyData WatermarkScaleProperty =
                RegisterProperty(nameof(WatermarkScale), typeof(double), 0.2);

            [DefaultValue(0.5)]
            public double WatermarkOpacity
            {
                get => GetValue<double>(WatermarkOpacityProperty);
                set => SetValue(WatermarkOpacityProperty, value);
            }
            public static readonly PropertyData WatermarkOpacityProperty =
                RegisterProperty(nameof(WatermarkOpacity), typeof(double), 0.5);

        }


        /// <summary>
        /// Performance settings; the only property gets a machine-dependent default at load time.
        /// </summary>
        public class PerformanceConfiguration : ConfigurationGroupBase
        {
            /// <summary>
            /// The registered default is 2, but LoadPropertyFromStorage below uses the processor
            /// count instead when storage has no value, so 2 is only seen before loading.
            /// </summary>
            [DefaultValue(2)]
            public int MaxDegreeOfParallelism
            {
                get => GetValue<int>(MaxDegreeOfParallelismProperty);
                set => SetValue(MaxDegreeOfParallelismProperty, value);
            }
            public static readonly PropertyData MaxDegreeOfParallelismProperty =
                RegisterProperty(nameof(MaxDegreeOfParallelism), typeof(int), 2);

            protected override void LoadPropertyFromStorage(
                IConfigurationService configurationService, 
                string configurationKey, 
                PropertyData propertyData)
            {
                if (propertyData.Name == nameof(MaxDegreeOfParallelism))
                {
                    // On a machine with 8 logical processors and no stored value, the loaded value
                    // is 8.
                    var defaultValue = Environment.ProcessorCount;
                    var value = configurationService.GetRoamingValue(configurationKey, defaultValue);
                    // Sets the value directly and skips the base loader, so the registered default
                    // of 2 is never used as a storage fallback.
                    SetValue(propertyData, value);
                }
                else
                {
                    base.LoadPropertyFromStorage(
                        configurationService, 
                        configurationKey, 
                        propertyData);
                }
            }
        }


        /// <summary>
        /// Display settings for the preview and player; all properties load and save through the
        /// base class.
        /// </summary>
        public class PreviewConfiguration : ConfigurationGroupBase
        {
            /// <summary>
            /// Preview and thumbnail size limits are plain integers with defaults 1200 and 100;
            /// nothing here checks that the thumbnail limit is smaller.
            /// </summary>
            [DefaultValue(1200)]
            public int PreviewMaxSize
            {
                get => GetValue<int>(PreviewMaxSizeProperty);
                set => SetValue(PreviewMaxSizeProperty, value);
            }
            public static readonly PropertyData PreviewMaxSizeProperty =
                RegisterProperty(nameof(PreviewMaxSize), typeof(int), 1200);


            [DefaultValue(100)]
            public int ThumbnailMaxSize
            {
                get => GetValue<int>(ThumbnailMaxSizeProperty);
                set => SetValue(ThumbnailMaxSizeProperty, value);
            }
            public static readonly PropertyData ThumbnailMaxSizeProperty =
                RegisterProperty(nameof(ThumbnailMaxSize), typeof(int), 100);


            /// <summary>
            /// Mouse sensitivity and player speed both default to 0.5 and are unbounded doubles
            /// here.
            /// </summary>
            [DefaultValue(0.5)]
            public double MouseSensitivity
            {
                get => GetValue<double>(MouseSensitivityProperty);
                set => SetValue(MouseSensitivityProperty, value);
            }
            public static readonly PropertyData MouseSensitivityProperty =
                RegisterProperty(nameof(MouseSensitivity), typeof(double), 0.5);

            
            [DefaultValue(0.5)]
            public double PlayerSpeed
            {
                get => GetValue<double>(PlayerSpeedProperty);
                set => SetValue(PlayerSpeedProperty, value);
            }
            public static readonly PropertyData PlayerSpeedProperty =
                RegisterProperty(nameof(PlayerSpeed), typeof(double), 0.5);


            /// <summary>
            /// The grid is off by default (None); the grid colour below is kept even while no grid
            /// is chosen.
            /// </summary>
            [DefaultValue(PreviewGridType.None)]
            public PreviewGridType GridType
            {
                get => GetValue<PreviewGridType>(GridTypeProperty);
                set => SetValue(GridTypeProperty, value);
            }
            public static readonly PropertyData GridTypeProperty =
                RegisterProperty(nameof(GridType), typeof(PreviewGridType), PreviewGridType.None);


            [DefaultValue(PreviewGridColor.Red)]
            public PreviewGridColor GridColor
            {
                get => GetValue<PreviewGridColor>(GridColorProperty);
                set => SetValue(GridColorProperty, value);
            }
            public static readonly PropertyData GridColorProperty =
                RegisterProperty(nameof(GridColor), typeof(PreviewGridColor), PreviewGridColor.Red);
        }


        /// <summary>
        /// Settings for how projects are created and filled while shooting.
        /// </summary>
        public class ProjectManagementConfiguration : ConfigurationGroupBase
        {
            [DefaultValue(true)]
            public bool WillCopySettingsWhenCreatingEmptyProject
            {
                get => GetValue<bool>(WillCopySettingsWhenCreatingEmptyProjectProperty);
                set => SetValue(WillCopySettingsWhenCreatingEmptyProjectProperty, value);
            }
            public static readonly PropertyData WillCopySettingsWhenCreatingEmptyProjectProperty =
                RegisterProperty(nameof(WillCopySettingsWhenCreatingEmptyProject), typeof(bool), true);


            [DefaultValue(false)]
            public bool RequestProductCodeBeforeShooting
            {
                get => GetValue<bool>(RequestProductCodeBeforeShootingProperty);
                set => SetValue(RequestProductCodeBeforeShootingProperty, value);
            }
            public static readonly PropertyData RequestProductCodeBeforeShootingProperty =
                RegisterProperty(nameof(RequestProductCodeBeforeShooting), typeof(bool), false);

            /// <summary>
            /// The type is fully qualified because the property has the same name as the enum; the
            /// attribute and registration still use the short name for the enum member.
            /// </summary>
            [DefaultValue(PhotoShootingStrategy.ReplaceContentOfActiveProject)]
            public Configuration.Models.PhotoShootingStrategy PhotoShootingStrategy
            {
                get => GetValue<Configuration.Models.PhotoShootingStrategy>(PhotoShootingStrategyProperty);
                set => SetValue(PhotoShootingStrategyProperty, value);
            }
            public static readonly PropertyData PhotoShootingStrategyProperty =
                RegisterProperty(nameof(PhotoShootingStrategy), typeof(Configuration.Models.PhotoShootingStrategy), PhotoShootingStrategy.ReplaceContentOfActiveProject);
        }


        /// <summary>
        /// Settings for connecting to the RD300 turntable and for its step count.
        /// </summary>
        public class TurntableConfiguration : ConfigurationGroupBase
        {
            [DefaultValue(false)]
            public bool ShouldConnectToRD300
            {
                get => GetValue<bool>(ShouldConnectToRD300Property);
                set => SetValue(ShouldConnectToRD300Property, value);
            }
            public static readonly PropertyData ShouldConnectToRD300Property =
                RegisterProperty(nameof(ShouldConnectToRD300), typeof(bool), false);


            /// <summary>
            /// The address is kept as a string, so this class does not check its format.
            /// </summary>
            [DefaultValue("192.168.88.100")]
            public string RD300Ip
            {
                get => GetValue<string>(RD300IpProperty);
                set => SetValue(RD300IpProperty, value);
            }
            public static readonly PropertyData RD300IpProperty =
                RegisterProperty(nameof(RD300Ip), typeof(string), "192.168.88.100");


            /// <summary>
            /// Stored as a short, so only values up to 32767 fit; the registration casts 502 to
            /// short to match the registered type.
            /// </summary>
            [DefaultValue(502)]
            public short RD300Port
            {
                get => GetValue<short>(RD300PortProperty);
                set => SetValue(RD300PortProperty, value);
            }
            public static readonly PropertyData RD300PortProperty =
                RegisterProperty(nameof(RD300Port), typeof(short), (short)502);


            /// <summary>
            /// The override flag and the override value below are separate properties; the flag
            /// defaults to false and the value defaults to 10240.
            /// </summary>
            [DefaultValue(false)]
            public bool IsOverridingStepsPerRound
            {
                get => GetValue<bool>(IsOverridingStepsPerRoundProperty);
                set => SetValue(IsOverridingStepsPerRoundProperty, value);
            }
            public static readonly PropertyData IsOverridingStepsPerRoundProperty =
                RegisterProperty(nameof(IsOverridingStepsPerRound), typeof(bool), false);


            [DefaultValue(10240)]
            public int StepsPerRoundOverrideValue
            {
                get => GetValue<int>(StepsPerRoundOverrideValueProperty);
                set => SetValue(StepsPerRoundOverrideValueProperty, value);
            }
            public static readonly PropertyData StepsPerRoundOverrideValueProperty =
                RegisterProperty(nameof(StepsPerRoundOverrideValue), typeof(int), 10240);
        }
    }
}
