/*
 * Holds the settings for a photo shoot as Catel-registered properties: shooting type, photo
 * counts, start and end angles, image rotation and flip, crane positions, the delays between steps
 * and video compensation values. Every property reads and writes its value through the
 * PropertyData field registered for it, so each field and its property must stay paired with a
 * matching name and type. The constructor assigns the starting values, and anything it leaves out
 * keeps the default of its type, such as 0, false or the enum's zero value.
 */
using System;
using Catel.Data;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class PhotoShootingSettingsGroup : ProjectSettingsGroupBase
    {
        /// <summary>
        /// Each field is the key that its property's getter and setter pass to GetValue and
        /// SetValue, and the type given here matches the property's declared type.
        /// </summary>
        public static readonly PropertyData ShootingTypeProperty = RegisterProperty(nameof(ShootingType), typeof(PhotoShootingType));
        public static readonly PropertyData PhotosCountYProperty = RegisterProperty(nameof(PhotosCountY), typeof(int));
        public static readonly PropertyData FirstPhotoPositionDegreesProperty = RegisterProperty(nameof(FirstPhotoPositionDegrees), typeof(int));
        public static readonly PropertyData LastPhotoPositionDegreesProperty = RegisterProperty(nameof(LastPhotoPositionDegrees), typeof(int));
        public static readonly PropertyData ImageRotationProperty = RegisterProperty(nameof(ImageRotation), typeof(PhotoSetImageRotation));
        public static readonly PropertyData FlipVerticallyProperty = RegisterProperty(nameof(FlipVertically), typeof(bool));
        public static readonly PropertyData ReverseRotationProperty = RegisterProperty(nameof(ReverseRotation), typeof(bool));
        public static readonly PropertyData UnlockAfterPhotoShootingProperty = RegisterProperty(nameof(UnlockAfterPhotoShooting), typeof(bool));
        public static readonly PropertyData AppendSinglePhotosProperty = RegisterProperty(nameof(AppendSinglePhotos), typeof(bool));
        public static readonly PropertyData LowCranePositionDegreesProperty = RegisterProperty(nameof(LowCranePositionDegrees), typeof(int));
        public static readonly PropertyData HighCranePositionDegreesProperty = RegisterProperty(nameof(HighCranePositionDegrees), typeof(int));
        public static readonly PropertyData ReturnCraneToStartProperty = RegisterProperty(nameof(ReturnCraneToStart), typeof(bool));
        public static readonly PropertyData DelayBeforeCraneLiftProperty = RegisterProperty(nameof(DelayBeforeCraneLift), typeof(TimeSpan));
        public static readonly PropertyData DelayAfterCraneLiftProperty = RegisterProperty(nameof(DelayAfterCraneLift), typeof(TimeSpan));
        public static readonly PropertyData DelayBeforeTakingPhotoProperty = RegisterProperty(nameof(DelayBeforeTakingPhoto), typeof(TimeSpan));
        public static readonly PropertyData DelayAfterTakingPhotoProperty = RegisterProperty(nameof(DelayAfterTakingPhoto), typeof(TimeSpan));
        public static readonly PropertyData DelayBetweenCamerasProperty = RegisterProperty(nameof(DelayBetweenCameras), typeof(TimeSpan));
        public static readonly PropertyData PhotosCountProperty = RegisterProperty(nameof(PhotosCount), typeof(int));
        public static readonly PropertyData RowStartStrategyProperty = RegisterProperty(nameof(RowStartStrategy), typeof(PhotoShootingRowStartStrategy));
        public static readonly PropertyData VideoAccelerationOffsetProperty = RegisterProperty(nameof(VideoAccelerationOffset), typeof(int));
        public static readonly PropertyData VideoStartCompensationAngleProperty = RegisterProperty(nameof(VideoStartCompensationAngle), typeof(double));
        public static readonly PropertyData VideoEndCompensationAngleProperty = RegisterProperty(nameof(VideoEndCompensationAngle), typeof(double));

        /// <summary>
        /// The constructor does not set this, so a new group starts with the enum's zero value.
        /// </summary>
        public PhotoShootingType ShootingType
        {
            get => GetValue<PhotoShootingType>(ShootingTypeProperty);
            set => SetValue(ShootingTypeProperty, value);
        }

        /// <summary>
        /// Starts at 1 from the constructor, while PhotosCount starts at 36.
        /// </summary>
        public int PhotosCountY
        {
            get => GetValue<int>(PhotosCountYProperty);
            set => SetValue(PhotosCountYProperty, value);
        }

        /// <summary>
        /// Starts at 0 and LastPhotoPositionDegrees at 360, so a new group spans 360 degrees
        /// between the two.
        /// </summary>
        public int FirstPhotoPositionDegrees
        {
            get => GetValue<int>(FirstPhotoPositionDegreesProperty);
            set => SetValue(FirstPhotoPositionDegreesProperty, value);
        }

        public int LastPhotoPositionDegrees
        {
            get => GetValue<int>(LastPhotoPositionDegreesProperty);
            set => SetValue(LastPhotoPositionDegreesProperty, value);
        }

        /// <summary>
        /// Left at its type's default by the constructor, like the four flags below: the enum's
        /// zero value here, and false for FlipVertically, ReverseRotation, UnlockAfterPhotoShooting
        /// and AppendSinglePhotos.
        /// </summary>
        public PhotoSetImageRotation ImageRotation
        {
            get => GetValue<PhotoSetImageRotation>(ImageRotationProperty);
            set => SetValue(ImageRotationProperty, value);
        }

        public bool FlipVertically
        {
            get => GetValue<bool>(FlipVerticallyProperty);
            set => SetValue(FlipVerticallyProperty, value);
        }

        public bool ReverseRotation
        {
            get => GetValue<bool>(ReverseRotationProperty);
            set => SetValue(ReverseRotationProperty, value);
        }

        public bool UnlockAfterPhotoShooting
        {
            get => GetValue<bool>(UnlockAfterPhotoShootingProperty);
            set => SetValue(UnlockAfterPhotoShootingProperty, value);
        }

        public bool AppendSinglePhotos
        {
            get => GetValue<bool>(AppendSinglePhotosProperty);
            set => SetValue(AppendSinglePhotosProperty, value);
        }

        /// <summary>
        /// Starts at 0 while HighCranePositionDegrees starts at 90, a gap of 90 degrees between the
        /// two crane positions.
        /// </summary>
        public int LowCranePositionDegrees
        {
            get => GetValue<int>(LowCranePositionDegreesProperty);
            set => SetValue(LowCranePositionDegreesProperty, value);
        }

        public int HighCranePositionDegrees
        {
            get => GetValue<int>(HighCranePositionDegreesProperty);
            set => SetValue(HighCranePositionDegreesProperty, value);
        }

        /// <summary>
        /// The only boolean in this group that the constructor turns on; it starts true.
        /// </summary>
        public bool ReturnCraneToStart
        {
            get => GetValue<bool>(ReturnCraneToStartProperty);
            set => SetValue(ReturnCraneToStartProperty, value);
        }

        /// <summary>
        /// All five delays start at TimeSpan.Zero; the constructor sets each one explicitly, which
        /// equals what an unset TimeSpan would hold anyway.
        /// </summary>
        public TimeSpan DelayBeforeCraneLift
        {
            get => GetValue<TimeSpan>(DelayBeforeCraneLiftProperty);
            set => SetValue(DelayBeforeCraneLiftProperty, value);
        }

        public TimeSpan DelayAfterCraneLift
        {
            get => GetValue<TimeSpan>(DelayAfterCraneLiftProperty);
            set => SetValue(DelayAfterCraneLiftProperty, value);
        }

        public TimeSpan DelayBeforeTakingPhoto
        {
            get => GetValue<TimeSpan>(DelayBeforeTakingPhotoProperty);
            set => SetValue(DelayBeforeTakingPhotoProperty, value);
        }

        public TimeSpan DelayAfterTakingPhoto
        {
            get => GetValue<TimeSpan>(DelayAfterTakingPhotoProperty);
            set => SetValue(DelayAfterTakingPhotoProperty, value);
        }

        public TimeSpan DelayBetweenCameras
        {
            get => GetValue<TimeSpan>(DelayBetweenCamerasProperty);
            set => SetValue(DelayBetweenCamerasProperty, value);
        }

        /// <summary>
        /// Starts at 36 and is stored separately from PhotosCountY; nothing here ties one to the
        /// other.
        /// </summary>
        public int PhotosCount
        {
            get => GetValue<int>(PhotosCountProperty);
            set => SetValue(PhotosCountProperty, value);
        }

        /// <summary>
        /// The constructor does not set this, so it starts at the enum's zero value.
        /// </summary>
        public PhotoShootingRowStartStrategy RowStartStrategy
        {
            get => GetValue<PhotoShootingRowStartStrategy>(RowStartStrategyProperty);
            set => SetValue(RowStartStrategyProperty, value);
        }

        /// <summary>
        /// Starts at 90 and is stored as an int, unlike the two compensation angles that follow,
        /// which are doubles.
        /// </summary>
        public int VideoAccelerationOffset
        {
            get => GetValue<int>(VideoAccelerationOffsetProperty);
            set => SetValue(VideoAccelerationOffsetProperty, value);
        }

        /// <summary>
        /// Starts at 10, the int literal in the constructor widened to 10.0, while
        /// VideoEndCompensationAngle starts at 1.0.
        /// </summary>
        public double VideoStartCompensationAngle
        {
            get => GetValue<double>(VideoStartCompensationAngleProperty);
            set => SetValue(VideoStartCompensationAngleProperty, value);
        }

        public double VideoEndCompensationAngle
        {
            get => GetValue<double>(VideoEndCompensationAngleProperty);
            set => SetValue(VideoEndCompensationAngleProperty, value);
        }

        /// <summary>
        /// Assigns the starting values through the same setters callers use, in reverse order of
        /// declaration; no assignment reads another value, so the order does not change the result.
        /// </summary>
        public PhotoShootingSettingsGroup()
        {
            VideoEndCompensationAngle = 1.0;
            VideoStartCompensationAngle = 10;
            VideoAccelerationOffset = 90;
            PhotosCount = 36;
            DelayBetweenCameras = TimeSpan.Zero;
            DelayAfterTakingPhoto = TimeSpan.Zero;
            DelayBeforeTakingPhoto = TimeSpan.Zero;
            DelayAfterCraneLift = TimeSpan.Zero;
            DelayBeforeCraneLift = TimeSpan.Zero;
            ReturnCraneToStart = true;
            HighCranePositionDegrees = 90;
            LastPhotoPositionDegrees = 360;
            PhotosCountY = 1;
        }
    }
}
