/*
 * Holds four live-view display choices in one object: the preview grid type, the grid colour, the
 * live-view effect and the image rotation. Each setter stores a new value and raises
 * PropertyChanged with its own name, so anything holding this object sees the current choices and
 * can react when one changes.
 */
namespace Valmetra.Photo3DStudio.Services
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
    using Valmetra.Photo3DStudio.Services.Interfaces;

    internal class LiveViewMediatorService : ILiveViewMediatorService
    {
        /// <summary>
        /// Each field starts at its enum's default value until a setter assigns it.
        /// </summary>
        private PreviewGridType _selectedGridType;
        private PreviewGridColor _selectedGridColor;
        private LiveViewEffect _selectedLiveViewEffect;
        private PhotoSetImageRotation _rotation;

        public LiveViewMediatorService(ICameraManagerService cameraManagerService)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PreviewGridType SelectedGridType
        {
            get => _selectedGridType;
            set
            {
                // Assigning the value already held returns early, so subscribers are told only
                // about real changes and no event fires for a repeated assignment.
                if (_selectedGridType == value)
                {
                    return;
                }

                _selectedGridType = value;
                OnPropertyChanged();
            }
        }

        public PreviewGridColor SelectedGridColor
        {
            get => _selectedGridColor;
            set
            {
                if (_selectedGridColor == value)
                {
                    return;
                }

                _selectedGridColor = value;
                OnPropertyChanged();
            }
        }

        public LiveViewEffect SelectedLiveViewEffect
        {
            get => _selectedLiveViewEffect;
            set
            {
                if (_selectedLiveViewEffect == value)
                {
                    return;
                }

                _selectedLiveViewEffect = value;
                OnPropertyChanged();
            }
        }

        public PhotoSetImageRotation Rotation
        {
            get => _rotation;
            set
            {
                if (_rotation == value)
                {
                    return;
                }

                _rotation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the caller's name, so a call from the Rotation
        /// setter raises the event for "Rotation" without passing it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call raises nothing when no one has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
