// Stand-in for Orchestra's AboutInfo (the package is not served): what the program says about
// itself; unset texts fall back to the entry assembly's attributes.
using System;
using System.Reflection;

namespace Orchestra.Models
{
    public class AboutInfo
    {
        public AboutInfo(Uri companyLogoUri = null, string logoImageSource = null, Uri websiteUri = null, string websiteDisplayText = null,
            string company = null, string copyright = null, string description = null, string version = null,
            string informationalVersion = null, Uri licenseUri = null, string licenseText = null, string buildDateTime = null,
            string appIconSource = null, string productName = null, string displayName = null, Assembly assembly = null)
        {
            assembly ??= Assembly.GetEntryAssembly();
            CompanyLogoUri = companyLogoUri;
            LogoImageSource = logoImageSource;
            WebsiteUri = websiteUri;
            WebsiteDisplayText = websiteDisplayText ?? websiteUri?.ToString();
            Company = company ?? assembly?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            Copyright = copyright ?? assembly?.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            Description = description ?? assembly?.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
            Version = version ?? assembly?.GetName().Version?.ToString();
            InformationalVersion = informationalVersion ?? assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            LicenseUri = licenseUri;
            LicenseText = licenseText;
            BuildDateTime = buildDateTime;
            AppIconSource = appIconSource;
            ProductName = productName ?? assembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            DisplayName = displayName ?? ProductName;
        }

        public Uri CompanyLogoUri { get; }

        public string LogoImageSource { get; }

        public Uri WebsiteUri { get; }

        public string WebsiteDisplayText { get; }

        public string Company { get; }

        public string Copyright { get; }

        public string Description { get; }

        public string Version { get; }

        public string InformationalVersion { get; }

        public Uri LicenseUri { get; }

        public string LicenseText { get; }

        public string BuildDateTime { get; }

        public string AppIconSource { get; }

        public string ProductName { get; }

        public string DisplayName { get; }
    }
}
