using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.Views.ScanHistory;
using Autofac;
using Plugin.Iconize;

namespace MITEVEX.TabPages
{
    /// <summary>
    /// Scan history opened from the home page: all scans in the first tab, out-of-bound scans in
    /// the second, each with its own view model.
    /// </summary>
    public class ScanHistoryMain : IconTabbedPage
    {
        public ScanHistoryMain()
        {
            Children.Add(new ScanHistoryAll(AppContainer.Container.Resolve<ScanHistoryViewModel>(new NamedParameter("isOoB", false), new NamedParameter("nav", Navigation))));
            Children.Add(new ScanHistoryOoB(AppContainer.Container.Resolve<ScanHistoryViewModel>(new NamedParameter("isOoB", true), new NamedParameter("nav", Navigation))));
            Title = AppResources.PAGE_NAME_HISTORIC;
            BarBackgroundColor = AppColorService.Get("purpleThemeColor");
        }
    }
}
