/*
 * Supplies the about-box data: a logo image from the application's pack resources and the product
 * name given twice, with every other AboutInfo argument left null.
 */
using System;
using Orchestra.Models;
using Orchestra.Services;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    public class CustomAboutInfoService : IAboutInfoService
    {
        public AboutInfo GetAboutInfo()
        {
            // The pack URI with the application authority points at a resource compiled into the
            // application assembly.
            return new AboutInfo(
                new Uri("pack://application:,,,/Resources/Images/CompanyLogo.png", UriKind.RelativeOrAbsolute),
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                "Photo3D Studio 2 Light",
                "Photo3D Studio 2 Light",
                null);
        }
    }
}
