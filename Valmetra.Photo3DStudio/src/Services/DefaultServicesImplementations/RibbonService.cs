/*
 * Supplies the ribbon, main view and status bar elements to the Orchestra shell. The ribbon and
 * status bar are constructed directly, while the main view comes from the type factory so its
 * constructor dependencies are injected.
 */
using System.Windows;

using Catel.IoC;

using Orchestra.Services;

using Valmetra.Photo3DStudio.Core.Views;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    internal class RibbonService : IRibbonService
    {
        private readonly ITypeFactory _typeFactory;


        public RibbonService(ITypeFactory typeFactory)
        {
            _typeFactory = typeFactory;
        }


        public FrameworkElement GetRibbon()
        {
            return new RibbonView();
        }

        public FrameworkElement GetMainView()
        {
            return _typeFactory.CreateInstanceWithParametersAndAutoCompletion<MainView>();
        }

        public FrameworkElement GetStatusBar()
        {
            return new StatusBarView();
        }
    }
}
