/*
 * Lets the user choose an export resolution from a list of presets plus one editable custom entry.
 * The choice is written back through the mapped model properties. When original images exist, the
 * presets are the original size divided by each common divisor of width and height found up to the
 * square root of their GCD. Otherwise a fixed 3:2 list is used. The constructor picks the entry
 * that matches the model's current size, then falls back to the custom entry or the largest
 * preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    public class ExportResolutionPickerViewModel : ViewModelBase
    {
        public ExportResolutionPickerViewModel(ExportResolutionPicker model, ILanguageService languageService)
        {
            Model = model;

            // Model is assigned first so that the mapped ResolutionX/ResolutionY hold the model's
            // current size, which seeds the custom entry.
            CustomResolution = new ResolutionPickerEntryViewModel(true, ResolutionX, ResolutionY, languageService);

            if (Model.IsOriginalImagesAvailable)
            {
                var divisors = PossibleResolutionDivisors(OriginalImageResolutionX, OriginalImageResolutionY);

                // Divisors come ascending, so reversing them lists sizes smallest first. For
                // 6000x4000 (GCD 2000, square root about 44.7) the divisors 40…1 give 150x100 up
                // to 6000x4000.
                AvailableResolutions = divisors
                    .Reverse()
                    .Select(divisor => new ResolutionPickerEntryViewModel(
                        false,
                        OriginalImageResolutionX / divisor,
                        OriginalImageResolutionY / divisor,
                        languageService))
                    .Append(CustomResolution)
                    .ToArray();
            }
            else
            {
                AvailableResolutions = new[]
                {
                    new ResolutionPickerEntryViewModel(false, 225, 150, languageService),
                    new ResolutionPickerEntryViewModel(false, 300, 200, languageService),
                    new ResolutionPickerEntryViewModel(false, 450, 300, languageService),
                    new ResolutionPickerEntryViewModel(false, 600, 400, languageService),
                    new ResolutionPickerEntryViewModel(false, 960, 640, languageService),
                    new ResolutionPickerEntryViewModel(false, 1200, 800, languageService),
                    new ResolutionPickerEntryViewModel(false, 1536, 1024, languageService),
                    new ResolutionPickerEntryViewModel(false, 1920, 1280, languageService),
                    new ResolutionPickerEntryViewModel(false, 2400, 1600, languageService),
                    new ResolutionPickerEntryViewModel(false, 2880, 1920, languageService),
                    CustomResolution
                };
            }

            // Only non-custom entries are compared, so a size that merely equals the custom
            // entry's values is not treated as a preset.
            ResolutionPickerEntryViewModel preset = AvailableResolutions.SingleOrDefault(res =>
                !res.IsCustom && res.ResolutionX == ResolutionX && res.ResolutionY == ResolutionY);

            if (preset == null)
            {
                if (IsCustomResolution)
                {
                    // The aspect-ratio lock is turned on only when the custom ratio is within 0.01
                    // of the original image ratio.
                    if (Model.IsOriginalImagesAvailable)
                        CustomResolution.IsPreservingAspectRatio =
                            Math.Abs(CustomResolution.AspectRatio - ((double)OriginalImageResolutionX / OriginalImageResolutionY)) < 0.01;

                    SelectedResolution = CustomResolution;
                }
                else
                {
                    // The last preset is the largest, which is the full original size or
                    // 2880x1920.
                    SelectedResolution = AvailableResolutions.Last(res => !res.IsCustom);
                }
            }
            else
            {
                SelectedResolution = preset;
            }

            // Edits to the custom width or height reach the model only while the custom entry is
            // the selected one.
            CustomResolution.SubscribeToPropertyChanged(nameof(ResolutionPickerEntryViewModel.ResolutionX), (sender, args) =>
            {
                if (SelectedResolution.IsCustom)
                    OnSelectedResolutionChanged();
            });

            CustomResolution.SubscribeToPropertyChanged(nameof(ResolutionPickerEntryViewModel.ResolutionY), (sender, args) =>
            {
                if (SelectedResolution.IsCustom)
                    OnSelectedResolutionChanged();
            });
        }

        [Model(SupportIEditableObject = false)]
        public ExportResolutionPicker Model { get; private set; }

        public IReadOnlyCollection<ResolutionPickerEntryViewModel> AvailableResolutions { get; set; }

        public ResolutionPickerEntryViewModel SelectedResolution { get; set; }

        public ResolutionPickerEntryViewModel CustomResolution { get; private set; }

        [ViewModelToModel]
        public int OriginalImageResolutionX { get; private set; }

        [ViewModelToModel]
        public int OriginalImageResolutionY { get; private set; }

        [ViewModelToModel]
        public int ResolutionX { get; private set; }

        [ViewModelToModel]
        public int ResolutionY { get; private set; }

        [ViewModelToModel]
        public bool IsCustomResolution { get; set; }

        /// <summary>
        /// A custom selection keeps its own values. A preset copies its size into the custom entry
        /// with the aspect ratio locked, so switching to custom later starts from that preset.
        /// </summary>
        private void OnSelectedResolutionChanged()
        {
            if (SelectedResolution.IsCustom)
            {
                IsCustomResolution = true;
            }
            else
            {
                CustomResolution.ResolutionX = SelectedResolution.ResolutionX;
                CustomResolution.ResolutionY = SelectedResolution.ResolutionY;
                CustomResolution.IsPreservingAspectRatio = true;
                IsCustomResolution = false;
            }

            ResolutionX = SelectedResolution.ResolutionX;
            ResolutionY = SelectedResolution.ResolutionY;
        }

        /// <summary>
        /// Euclid's algorithm, for example (6000,4000) → (4000,6000) → (2000,4000) → (0,2000) →
        /// 2000.
        /// </summary>
        private static int GreatestCommonDivisor(int a, int b) => a == 0 ? b : GreatestCommonDivisor(b % a, a);

        private static IEnumerable<int> PossibleResolutionDivisors(int a, int b)
        {
            var n = GreatestCommonDivisor(a, b);

            // Checking up to the square root of the GCD yields only the small common divisors, in
            // ascending order. The first one is always 1, so the original size is always offered.
            for (var i = 1; i <= Math.Sqrt(n); i++)
            {
                if (a % i == 0 && b % i == 0)
                {
                    yield return i;
                }
            }
        }
    }
}
