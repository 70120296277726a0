/*
 * Backs the settings window by loading stored settings and exposing the language choice and the
 * turntable RD300 endpoint as separately editable values. On initialization it reloads settings
 * through the configuration provider service, picks the language entry matching the preferred
 * culture, and splits the stored RD300 address into four byte-sized octet properties plus a port.
 * On save it rebuilds the address from the octets and writes language, address and port into the
 * service's configuration. It then asks the service to persist and defers to the base save.
 * SaveAsync reads only the bound properties, so their values come from InitializeAsync or later
 * user edits.
 */
using Catel.Data;
using Catel.MVVM;
using Valmetra.Photo3DStudio.Configuration.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Configuration.ViewModels
{
    public class SettingsViewModel: ViewModelBase
    {
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        /// <summary>
        /// Fixed list of languages offered to the user; InitializeAsync selects one of these
        /// instances by matching CultureInfo, so SelectedLanguage always refers to an entry of this
        /// list after initialization.
        /// </summary>
        public IReadOnlyCollection<LanguageEntry> AvailableLanguages { get; } = new List<LanguageEntry>
        {
            new LanguageEntry(new CultureInfo("en-US"), "English"),
            new LanguageEntry(new CultureInfo("ru-RU"), "Русский"),
            new LanguageEntry(new CultureInfo("de-DE"), "Deutsch")
        };

        public SettingsViewModel(IApplicationConfigurationProviderService applicationConfigurationProviderService)
        {
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
        }

        public ConfigurationModel Configuration
        {
            get { return GetValue<ConfigurationModel>(ConfigurationProperty); }
            set { SetValue<ConfigurationModel>(ConfigurationProperty, value, true); }
        }

        /// <summary>
        /// Catel registration backing Configuration with a null default; GetValue and SetValue
        /// above read and write through it.
        /// </summary>
        public static readonly PropertyData ConfigurationProperty = RegisterProperty(nameof(Configuration), typeof(ConfigurationModel), null);

        public LanguageEntry SelectedLanguage
        {
            get { return GetValue<LanguageEntry>(SelectedLanguageProperty); }
            set { SetValue<LanguageEntry>(SelectedLanguageProperty, value, true); }
        }

        public static readonly PropertyData SelectedLanguageProperty = RegisterProperty(nameof(SelectedLanguage), typeof(LanguageEntry), null);

        /// <summary>
        /// Each octet property holds one byte of the IPv4 address, so every value is 0–255; octet 1
        /// is the most significant, e.g. 10 in 10.0.0.5.
        /// </summary>
        public byte RD300IpEndPointOctet1
        {
            get { return GetValue<byte>(RD300IpEndPointOctet1Property); }
            set { SetValue<byte>(RD300IpEndPointOctet1Property, value, true); }
        }

        public static readonly PropertyData RD300IpEndPointOctet1Property = RegisterProperty(nameof(RD300IpEndPointOctet1), typeof(byte), null);

        public byte RD300IpEndPointOctet2
        {
            get { return GetValue<byte>(RD300IpEndPointOctet2Property); }
            set { SetValue<byte>(RD300IpEndPointOctet2Property, value, true); }
        }

        public static readonly PropertyData RD300IpEndPointOctet2Property = RegisterProperty(nameof(RD300IpEndPointOctet2), typeof(byte), null);

        public byte RD300IpEndPointOctet3
        {
            get { return GetValue<byte>(RD300IpEndPointOctet3Property); }
            set { SetValue<byte>(RD300IpEndPointOctet3Property, value, true); }
        }

        public static readonly PropertyData RD300IpEndPointOctet3Property = RegisterProperty(nameof(RD300IpEndPointOctet3), typeof(byte), null);

        public byte RD300IpEndPointOctet4
        {
            get { return GetValue<byte>(RD300IpEndPointOctet4Property); }
            set { SetValue<byte>(RD300IpEndPointOctet4Property, value, true); }
        }

        public static readonly PropertyData RD300IpEndPointOctet4Property = RegisterProperty(nameof(RD300IpEndPointOctet4), typeof(byte), null);

        public short RD300IpEndPointPort
        {
            get { return GetValue<short>(RD300IpEndPointPortProperty); }
            set { SetValue<short>(RD300IpEndPointPortProperty, value, true); }
        }

        public static readonly PropertyData RD300IpEndPointPortProperty = RegisterProperty(nameof(RD300IpEndPointPort), typeof(short), null);

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Storage is loaded before Configuration is read, so the following lines see the
            // stored values.
            _applicationConfigurationProviderService.LoadSettingsFromStorage();
            Configuration = _applicationConfigurationProviderService.Configuration;
            // First throws InvalidOperationException when the preferred culture matches no entry;
            // CultureInfo.Equals compares by culture, so a separately created "de-DE" matches the
            // list's entry.
            SelectedLanguage = AvailableLanguages.First(lang => Equals(lang.CultureInfo, Configuration.Application.PreferredCulture));

            // IPAddress.Parse throws FormatException on a malformed address and IPEndPoint throws
            // ArgumentOutOfRangeException for a port outside 0–65535; either stops initialization.
            var endpoint = new IPEndPoint(IPAddress.Parse(Configuration.Turntable.RD300Ip), Configuration.Turntable.RD300Port);
            var bytes    =  endpoint.Address.GetAddressBytes();

            RD300IpEndPointOctet1 = bytes[0];
            RD300IpEndPointOctet2 = bytes[1];
            RD300IpEndPointOctet3 = bytes[2];
            RD300IpEndPointOctet4 = bytes[3];
            RD300IpEndPointPort   = Configuration.Turntable.RD300Port;

        }

        protected override Task<bool> SaveAsync()
        {
            // Values are written onto the service's Configuration object, which SaveChanges then
            // persists.
            _applicationConfigurationProviderService.Configuration.Application.PreferredCulture = SelectedLanguage.CultureInfo;

            var address = new IPAddress(new byte[] { RD300IpEndPointOctet1, RD300IpEndPointOctet2, RD300IpEndPointOctet3, RD300IpEndPointOctet4 });

            _applicationConfigurationProviderService.Configuration.Turntable.RD300Ip   = address.ToString();
            _applicationConfigurationProviderService.Configuration.Turntable.RD300Port = RD300IpEndPointPort;

            // SaveChanges runs before base.SaveAsync, so the stored settings are updated whatever
            // the base save returns.
            _applicationConfigurationProviderService.SaveChanges();
            return base.SaveAsync();
        }

        /// <summary>
        /// Immutable pairing of a culture with the name shown for it in the language list.
        /// </summary>
        public sealed class LanguageEntry
        {
            public LanguageEntry(CultureInfo cultureInfo, string displayName)
            {
                CultureInfo = cultureInfo;
                DisplayName = displayName;
            }

            public CultureInfo CultureInfo { get; }
            public string DisplayName { get; }
        }
    }
}
