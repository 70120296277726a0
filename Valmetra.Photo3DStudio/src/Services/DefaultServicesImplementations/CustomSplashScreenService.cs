/*
 * Supplies Orchestra's splash window by returning a new CustomSplashScreen on every call.
 */
using System.Windows;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Core.Views;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    public class CustomSplashScreenService : ISplashScreenService
    {
        public Window CreateSplashScreen()
        {
            return new CustomSplashScreen();
        }
    }
}
