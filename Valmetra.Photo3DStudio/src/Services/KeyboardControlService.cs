using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Catel.MVVM;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Handles keyboard input and dispatches it to processing services.
    /// </summary>
    /// <remarks>This class implements <see cref="IKeyboardControlService"/>.</remarks>
    internal class KeyboardControlService : IKeyboardControlService
    {
        #region Fields

        /// <summary>
        /// The service that can control the turntable.
        /// </summary>
        private readonly ITurntableControlStateManager _turntableControlStateManager;

        /// <summary>
        /// The service that can control the crane's Z-axis.
        /// </summary>
        private readonly ICraneControlStateManager _craneControlStateManager;

        /// <summary>
        /// The service that can process the image.
        /// </summary>
        private readonly IImageProcessingService _imageProcessingService;

        /// <summary>
        /// The service that can serve information about background processes.
        /// </summary>
        private readonly IBackgroundProcessManagerService _backgroundProcessManagerService;

        /// <summary>
        /// The service that can get access to the currently active project.
        /// </summary>
        private readonly IProjectManager _projectManager;

        /// <summary>
        /// The service that can get access to view models of particular models.
        /// </summary>
        private readonly IViewModelManager _viewModelManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the services.
        /// </summary>
        /// <param name="turntableControlStateManager">
        /// The service that can control the turntable.
        /// </param>
        /// <param name="craneControlStateManager">
        /// The service that can control the crane's Z axis.
        /// </param>
        /// <param name="imageProcessingService">
        /// The service that can process the image.
        /// </param>
        /// <param name="backgroundProcessManagerService">
        /// The service that can serve information about background processes.
        /// </param>
        /// <param name="projectManager">
        /// The service that can get access to the currently active project.
        /// </param>
        /// <param name="viewModelManager">
        /// The service that can get access to view models of particular models.
        /// </param>
        public KeyboardControlService(ITurntableControlStateManager turntableControlStateManager,
            ICraneControlStateManager craneControlStateManager, IImageProcessingService imageProcessingService,
            IBackgroundProcessManagerService backgroundProcessManagerService, IProjectManager projectManager,
            IViewModelManager viewModelManager)
        {
            _turntableControlStateManager = turntableControlStateManager;
            _craneControlStateManager = craneControlStateManager;
            _imageProcessingService = imageProcessingService;
            _backgroundProcessManagerService = backgroundProcessManagerService;
            _projectManager = projectManager;
            _viewModelManager = viewModelManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether a keyboard event comes from a control that handles keys itself.
        /// </summary>
        /// <param name="eventSource">The original source of the keyboard event.</param>
        /// <returns>
        /// <c>true</c> if the source is a slider, text box, combo box or check box;
        /// otherwise, <c>false</c>.
        /// </returns>
        private static bool IsFilteredUiElement(object eventSource)
        {
            // Keys from these controls are passed on untouched, so arrows still move a slider and
            // Space still types into a text box.
            return eventSource is Slider
                || eventSource is TextBox
                || eventSource is ComboBox
                || eventSource is CheckBox;
        }

        /// <inheritdoc />
        public bool HandlePreviewKeyDown(KeyEventArgs keyEventArgs)
        {
            Log.Debug("PreviewKeyDown {Key}", keyEventArgs.Key);
            // Photo-shooting mode takes priority over the filter editor, so keys go to the
            // shooting handlers even while the editor is open.
            return GetControlMode() switch
            {
                KeyboardControlMode.Normal => OnPreviewKeyDownNormalMode(keyEventArgs),
                KeyboardControlMode.PhotoShooting => OnPreviewKeyDownPhotoShooting(keyEventArgs),
                KeyboardControlMode.ImageProcessing => OnPreviewKeyDownImageProcessing(keyEventArgs),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <inheritdoc />
        public bool HandlePreviewKeyUp(KeyEventArgs keyEventArgs)
        {
            Log.Debug("PreviewKeyUp {Key}", keyEventArgs.Key);
            return GetControlMode() switch
            {
                KeyboardControlMode.Normal => OnPreviewKeyUpNormalMode(keyEventArgs),
                KeyboardControlMode.PhotoShooting => OnPreviewKeyUpPhotoShooting(keyEventArgs),
                KeyboardControlMode.ImageProcessing => OnPreviewKeyUpImageProcessing(keyEventArgs),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Gets the current keyboard control mode.
        /// </summary>
        /// <returns>The current keyboard control mode.</returns>
        private KeyboardControlMode GetControlMode()
        {
            // Only the presence of a running photo-shooting process is checked here; the process
            // itself is looked up again by each key handler.
            if (_backgroundProcessManagerService
                .HasBackgroundProcessOfType<PhotoShootingBackgroundProcess>())
            {
                return KeyboardControlMode.PhotoShooting;
            }

            return _imageProcessingService.IsFilterEditorOpened
                ? KeyboardControlMode.ImageProcessing
                : KeyboardControlMode.Normal;
        }

        /// <summary>
        /// Called when the <see cref="KeyboardControlMode.Normal"/> mode and the
        /// <see cref="Key.Up"/>, <see cref="Key.Down"/>, <see cref="Key.Left"/>,
        /// or <see cref="Key.Right"/> keys were pressed.
        /// </summary>
        /// <param name="args">The event args.</param>
        private bool OnPreviewKeyDownNormalMode(KeyEventArgs args)
        {
            // Returning false leaves the key for the focused control; every other path that acts
            // on the key returns true.
            if (IsFilteredUiElement(args.OriginalSource))
            {
                return false;
            }

            // Each case runs only when its CanExecute guard passes. Otherwise the key falls
            // through to the final return false and stays unhandled.
            switch (args.Key)
            {
                // The flag passed in is the rotation direction: true for Right, false for Left.
                // The same value goes to the CanExecute check so both calls agree.
                case Key.Right when _turntableControlStateManager.CanExecuteStartManualRotation(true):
                    _turntableControlStateManager.ExecuteStartManualRotation(true);
                    return true;
                case Key.Left when _turntableControlStateManager.CanExecuteStartManualRotation(false):
                    _turntableControlStateManager.ExecuteStartManualRotation(false);
                    return true;
                // Up passes true and Down passes false to the crane move. The guard takes no
                // direction, so both keys share one check.
                case Key.Up when _craneControlStateManager.CanExecuteManualMove():
                    _craneControlStateManager.ExecuteManualMove(true);
                    return true;
                case Key.Down when _craneControlStateManager.CanExecuteManualMove():
                    _craneControlStateManager.ExecuteManualMove(false);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the <see cref="KeyboardControlMode.PhotoShooting"/> mode and the
        /// <see cref="Key.Space"/>, <see cref="Key.F5"/>, or <see cref="Key.F6"/>
        /// keys were pressed.
        /// </summary>
        /// <param name="args">The event args.</param>
        private bool OnPreviewKeyDownPhotoShooting(KeyEventArgs args)
        {
            if (IsFilteredUiElement(args.OriginalSource))
            {
                return false;
            }

            switch (args.Key)
            {
                case Key.Space:
                    // SingleOrDefault throws if more than one shooting process is registered. Null
                    // is handled below by returning false.
                    var backgroundProcess = _backgroundProcessManagerService.BackgroundProcesses
                        .OfType<PhotoShootingBackgroundProcess>().SingleOrDefault();
                    // The null-conditional makes a missing process count as "cannot confirm", so
                    // Space stays unhandled.
                    if (backgroundProcess?.CanConfirmShot() != true)
                    {
                        return false;
                    }

                    // The confirmation is started and not awaited, so the key handler returns at
                    // once and does not block input while the shot completes.
                    backgroundProcess.ConfirmShotAsync().Forget();
                    return true;
                case Key.F5:
                    var backgroundToggleManual = _backgroundProcessManagerService.BackgroundProcesses
                        .OfType<PhotoShootingBackgroundProcess>().SingleOrDefault();
                    // This can be null if the shooting process ended between the mode check and
                    // this lookup.
                    if (backgroundToggleManual is null)
                    {
                        return false;
                    }

                    backgroundToggleManual.IsInManualMode = !backgroundToggleManual.IsInManualMode;
                    return true;
                case Key.F6:
                    var backgroundToggleTurn = _backgroundProcessManagerService.BackgroundProcesses
                        .OfType<PhotoShootingBackgroundProcess>().SingleOrDefault();
                    if (backgroundToggleTurn is null)
                    {
                        return false;
                    }

                    // No-rotation can only be switched on while manual mode is on, but it can
                    // always be switched off. For example, with manual mode off and no-rotation
                    // off, F6 leaves it off. With manual mode on, F6 turns it on, and a second F6
                    // turns it off.
                    backgroundToggleTurn.IsInNoRotationMode =
                        !backgroundToggleTurn.IsInNoRotationMode && backgroundToggleTurn.IsInManualMode;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the <see cref="KeyboardControlMode.ImageProcessing"/> mode and the
        /// <see cref="Key.Right"/>, <see cref="Key.Left"/>, <see cref="Key.Return"/>,
        /// or <see cref="Key.Escape"/> keys were pressed.
        /// </summary>
        /// <param name="args">The event args.</param>
        private bool OnPreviewKeyDownImageProcessing(KeyEventArgs args)
        {
            // This assumes an active project of type Project, whose content has exactly one view
            // model, a PhotoSetViewModel. A null project, a different project type, or zero or
            // several view models throws here.
            var project = (Project)_projectManager.ActiveProject!;
            var photoSetViewModel =
                _viewModelManager
                    .GetViewModelsOfModel(project.ProjectContent)
                    .Cast<PhotoSetViewModel>()
                    .Single();
            // Unlike the other modes, this mode does not skip filtered controls, so these keys are
            // taken even from a focused text box.
            switch (args.Key)
            {
                // The key is reported as handled even when there is no next frame, so it never
                // reaches other controls while the editor is open.
                case Key.Right:
                    if (photoSetViewModel.SelectNextFrame.CanExecute())
                    {
                        photoSetViewModel.SelectNextFrame.Execute();
                    }

                    return true;
                case Key.Left:
                    if (photoSetViewModel.SelectPreviousFrame.CanExecute())
                    {
                        photoSetViewModel.SelectPreviousFrame.Execute();
                    }

                    return true;
                // Return closes the filter with true and Escape closes it with false; both are
                // always consumed.
                case Key.Return:
                    _imageProcessingService.RequestFilterClosing(true);
                    return true;
                case Key.Escape:
                    _imageProcessingService.RequestFilterClosing(false);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the <see cref="KeyboardControlMode.Normal"/> mode and the
        /// <see cref="Key.Up"/>, <see cref="Key.Down"/>, <see cref="Key.Left"/>,
        /// or <see cref="Key.Right"/> keys were released.
        /// </summary>
        /// <param name="args">The event args.</param>
        private bool OnPreviewKeyUpNormalMode(KeyEventArgs args)
        {
            if (IsFilteredUiElement(args.OriginalSource))
            {
                return false;
            }

            // Releasing either turn key stops rotation whichever direction is running, so
            // releasing Left also stops a rotation started with Right.
            if ((args.Key == Key.Right || args.Key == Key.Left)
                && _turntableControlStateManager.CanExecuteStopManualRotation())
            {
                _turntableControlStateManager.ExecuteStopManualRotation();
                return true;
            }

            if ((args.Key == Key.Up || args.Key == Key.Down)
                && _craneControlStateManager.CanExecuteCancelMove(args.Key == Key.Up))
            {
                _craneControlStateManager.ExecuteCancelMove();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when a key was released in the <see cref="KeyboardControlMode.PhotoShooting"/> mode.
        /// </summary>
        /// <param name="keyEventArgs">The event args.</param>
        private bool OnPreviewKeyUpPhotoShooting(KeyEventArgs keyEventArgs)
        {
            // Key releases are never handled in this mode, so they pass on to the UI.
            return false;
        }

        /// <summary>
        /// Called when a key was released in the <see cref="KeyboardControlMode.ImageProcessing"/> mode.
        /// </summary>
        /// <param name="keyEventArgs">The event args.</param>
        private bool OnPreviewKeyUpImageProcessing(KeyEventArgs keyEventArgs)
        {
            return false;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Provides known keyboard control modes.
        /// </summary>
        private enum KeyboardControlMode
        {
            /// <summary>
            /// Normal is the mode used when no photo shooting is running and the filter editor is
            /// closed.
            /// </summary>
            Normal,

            PhotoShooting,

            ImageProcessing
        }

        #endregion
    }
}
