/*
 * Holds one product code string for a dialog whose title is looked up through the language
 * service.
 */
namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    using Catel.Data;
    using Catel.Services;
    using Valmetra.Photo3DStudio.Localization.ViewModels;

    public class ProductCodeDialogViewModel : LocalizedViewModelBase
    {
        public ProductCodeDialogViewModel(ILanguageService languageService)
            : base(languageService)
        {
        }

        public override string Title => LanguageService.GetString("Product code");

        public string ProductCode
        {
            get => GetValue<string>(ProductCodeProperty);
            set => SetValue(ProductCodeProperty, value);
        }

        /// <summary>
        /// Starts as null and is only stored here, with no validation of the entered code.
        /// </summary>
        public static readonly PropertyData ProductCodeProperty = RegisterProperty(nameof(ProductCode), typeof(string), null);
    }
}
