/*
 * Defines the string names under which command containers register with the command manager,
 * grouped into nested static classes per ribbon area, along with default keyboard gestures. Each
 * container passes one of these constants to its base constructor; for example, the exit container
 * uses Application.Exit. Names follow a "Group.Action" pattern. A gesture sits next to its command
 * in a field named after the command plus "InputGesture". Renaming a constant changes the
 * registered command name for every container and binding that uses it.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Windows.Input;
    using Catel.Services;
    using Catel.Windows.Input;
    using InputGesture = Catel.Windows.Input.InputGesture;

    /// <summary>
    /// List of application commands.
    /// </summary>
    internal static class Commands
    {
    /// <summary>
    /// List of commands for default Application ribbon category.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Application commands carry the ribbon's main project and app shortcuts.
        /// </summary>
        public const string Exit = "Application.Exit";
        /// <summary>
        /// Alt+F4 matches the usual window-closing chord.
        /// </summary>
        public static InputGesture ExitInputGesture = new InputGesture(Key.F4, ModifierKeys.Alt);
        public const string ImportProject = "Application.ImportProject";
        /// <summary>
        /// Ctrl+O starts the import of image or video files.
        /// </summary>
        public static InputGesture ImportProjectInputGesture = new InputGesture(Key.O, ModifierKeys.Control);
        public const string NewPhotoSetProject = "Application.NewPhotoSetProject";
        public static InputGesture NewPhotoSetProjectInputGesture = new InputGesture(Key.N, ModifierKeys.Control);
        public const string NewVideoProject = "Application.NewVideoProject";
        /// <summary>
        /// Ctrl+M for a new video project sits next to Ctrl+N for a new photo set.
        /// </summary>
        public static InputGesture NewVideoProjectInputGesture = new InputGesture(Key.M, ModifierKeys.Control);
        public const string CloseProject = "Application.CloseProject";
        /// <summary>
        /// Ctrl+F4 closes the current project, while Alt+F4 on the same key exits the application.
        /// Only the modifier tells the two apart.
        /// </summary>
        public static InputGesture CloseProjectInputGesture = new InputGesture(Key.F4, ModifierKeys.Control);
        public const string OpenSettings = "Application.OpenSettings";
        /// <summary>
        /// Ctrl+Alt+S joins two ModifierKeys flags with a bitwise OR, so both keys must be held
        /// down.
        /// </summary>
        public static InputGesture OpenSettingsInputGesture = new InputGesture(Key.S, ModifierKeys.Control | ModifierKeys.Alt);
    }

    /// <summary>
    /// List of commands for "Device Actions" button.
    /// </summary>
    public static class DeviceActions
    {
        public const string MoveClockwise = "DeviceActions.MoveClockwise";
        /// <summary>
        /// Bare arrow keys with no modifier: Right moves the turntable clockwise and Left moves it
        /// counter-clockwise.
        /// </summary>
        public static InputGesture MoveClockwiseInputGesture = new InputGesture(Key.Right);
        public const string MoveCounterClockwise = "DeviceActions.MoveCounterClockwise";
        public static InputGesture MoveCounterClockwiseInputGesture = new InputGesture(Key.Left);
    }

    /// <summary>
    /// List of commands for "Photo Shooting" button.
    /// </summary>
    public static class PhotoShooting
    {
        /// <summary>
        /// Start photo sequence.
        /// </summary>
        public const string Start = "PhotoShooting.Start";
        /// <summary>
        /// Ctrl+T starts a photo sequence, while Ctrl+G takes a single shot.
        /// </summary>
        public static InputGesture StartInputGesture = new InputGesture(Key.T, ModifierKeys.Control);

        public const string SingleShoot = "PhotoShooting.SingleShoot";
        public static InputGesture SingleShootInputGesture = new InputGesture(Key.G, ModifierKeys.Control);

        /// <summary>
        /// No gesture field is defined for ReshootFrame.
        /// </summary>
        public const string ReshootFrame = "PhotoShooting.ReshootFrame";
    }

    /// <summary>
    /// List of commands for "Image Processing" button.
    /// </summary>
    public static class ImageProcessing
    {
        public const string Undo = "ImageProcessing.Undo";
        /// <summary>
        /// Ctrl+Z is the gesture for ImageProcessing.Undo.
        /// </summary>
        public static InputGesture UndoInputGesture = new InputGesture(Key.Z, ModifierKeys.Control);
        /// <summary>
        /// RestoreOriginals, Sharpening and Watermark have no gesture fields here.
        /// </summary>
        public const string RestoreOriginals = "ImageProcessing.RestoreOriginals";
        public const string ReverseOrder = "ImageProcessing.ReverseOrder";
        /// <summary>
        /// Ctrl+R reverses the image order.
        /// </summary>
        public static InputGesture ReverseOrderInputGesture = new InputGesture(Key.R, ModifierKeys.Control);
        public const string SetFirstImage = "ImageProcessing.SetFirstImage";
        public static InputGesture SetFirstImageInputGesture = new InputGesture(Key.F, ModifierKeys.Control);
        public const string BrightnessContrast = "ImageProcessing.BrightnessContrast";
        public static InputGesture BrightnessContrastInputGesture = new InputGesture(Key.B, ModifierKeys.Control);
        public const string Sharpening = "ImageProcessing.Sharpening";
        public const string ColorLevels = "ImageProcessing.ColorLevels";
        /// <summary>
        /// Ctrl+L opens color levels, and Ctrl+K opens crop.
        /// </summary>
        public static InputGesture ColorLevelsInputGesture = new InputGesture(Key.L, ModifierKeys.Control);
        public const string Crop = "ImageProcessing.Crop";
        public static InputGesture CropInputGesture = new InputGesture(Key.K, ModifierKeys.Control);
        public const string Watermark = "ImageProcessing.Watermark";
    }

    /// <summary>
    /// List of commands for "Photo Set Actions" button.
    /// </summary>
    public static class PhotoSetActions
    {
        /// <summary>
        /// DeleteFrame is the only photo-set action and has no gesture field.
        /// </summary>
        public const string DeleteFrame = "PhotoSetActions.DeleteFrame";
    }
}
}
