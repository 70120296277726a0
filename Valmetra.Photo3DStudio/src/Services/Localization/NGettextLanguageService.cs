using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Catel.Services;
using NGettext;
using Serilog;
using System;
using System.Globalization;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    public class NGettextLanguageService : ILanguageServiceExtended
    {
        #region Private Fields
        private readonly Catel.Services.ILanguageService _defaultLanguageService;
        private CultureInfo _preferredCulture;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the NGettextLanguageService class.
        /// </summary>
        public NGettextLanguageService(Catel.Services.ILanguageService defaultLanguageService)
        {
            _defaultLanguageService = defaultLanguageService;

            // The fallback is the invariant culture; GetString tries it only when the preferred
            // culture returns a blank string.
            FallbackCulture = CultureInfo.InvariantCulture;

            // The first PreferredCulture assignment loads CurrentCatalog, because
            // _preferredCulture starts null and differs from the current UI culture.
            PreferredCulture = CultureInfo.CurrentUICulture;
        }
        #endregion

        public event EventHandler<EventArgs> LanguageUpdated;

        #region ILanguageService Interface
        /// <summary>
        /// The fallback/default language to use.
        /// </summary>
        public CultureInfo FallbackCulture { get; set; }

        /// <summary>
        /// The preferred language to use.
        /// </summary>
        public CultureInfo PreferredCulture
        {
            get
            {
                return _preferredCulture;
            }

            set
            {
                // Setting the same culture again skips reloading the catalog and does not raise
                // LanguageUpdated.
                if (Equals(_preferredCulture, value))
                {
                    return;
                }

                // The wrapped service is updated before the catalog reload, so it already has the
                // new culture when LanguageUpdated fires.
                _defaultLanguageService.PreferredCulture = value;

                _preferredCulture = value;

                CurrentCatalog = GetCatalog(PreferredCulture);

                LanguageUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to cache results.
        /// </summary>
        public bool CacheResults { get; set; }

        public ICatalog CurrentCatalog { get; private set; }

        private static ICatalog GetCatalog(CultureInfo cultureInfo)
        {
            try
            {
                // The catalog domain is Photo3DStudio, read from the application's base directory. A
                // load failure is logged and rethrown, so the culture change fails partway after
                // the wrapped service was already updated.
                return new Catalog("Photo3DStudio", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Localization"), cultureInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get the NGettext catalog");
                throw;
            }

        }

        /// <summary>
        /// Registering language sources is not supported.
        /// </summary>
        /// <param name="languageSource">The language source to use to retrieve resources.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// Always thrown.
        /// </exception>
        public void RegisterLanguageSource(ILanguageSource languageSource)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Preloading language sources is not supported.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">
        /// Always thrown.
        /// </exception>
        public void PreloadLanguageSources()
        {
            throw new NotSupportedException();
        }

        public void ClearLanguageResources()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the language string by key.
        /// </summary>
        /// <param name="resourceName">Name of the language entry.</param>
        /// <returns>
        /// Language entry if any, otherwise <c>null</c>.
        /// </returns>
        public string GetString(string resourceName)
        {
            var result = GetString(resourceName, PreferredCulture);

            if (string.IsNullOrWhiteSpace(result))
            {
                result = GetString(resourceName, FallbackCulture);
            }

            return result;
        }

        /// <summary>
        /// Gets the language string by key.
        /// </summary>
        /// <param name="resourceName">Name of the language entry.</param>
        /// <param name="cultureInfo">The culture to use for the resource name.</param>
        /// <returns>
        /// Language entry if any, otherwise <c>null</c>.
        /// </returns>
        public string GetString(string resourceName, CultureInfo cultureInfo)
        {
            // The wrapped Catel service is tried first. The gettext catalog is used only when it
            // returns blank, and always with CurrentCatalog, whatever culture was passed.
            var result = _defaultLanguageService.GetString(resourceName, cultureInfo);

            if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }

            try
            {
                // The catalog's culture comes only from PreferredCulture, so the fallback pass in
                // GetString(string) queries the same catalog again.
                result = CurrentCatalog.GetString(resourceName);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get string for resource name '{0}'", resourceName);
            }

            // Blank results and catalog errors both end here as null.
            return null;
        }

        /// <summary>
        /// Getting a language string from a specific language source is not supported.
        /// </summary>
        /// <param name="languageSource">The language source to use.</param>
        /// <param name="resourceName">Name of the language entry.</param>
        /// <param name="cultureInfo">The culture to use for the resource name.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// Always thrown.
        /// </exception>
        public string GetString(ILanguageSource languageSource, string resourceName, CultureInfo cultureInfo)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
