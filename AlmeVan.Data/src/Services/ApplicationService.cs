/*
 * Runs the application's shutdown once: it sets the shared AppClose flag before the first await,
 * so repeated calls return at once. It then awaits both monitoring view models' closing handlers,
 * flushes pending saves and settings, and shuts WPF down last.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using AlmeVan.Data.Behaviors;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Services
{
    public class ApplicationService : IApplicationService
    {
        private readonly IServiceProvider _serviceProvider;

        public ApplicationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task ShutDownAsync()
        {
            if (App.AppData.AppClose)
                return;


            App.AppData.AppClose = true;

            var monitoringViewModel = _serviceProvider.GetService<IMonitoringTabViewModel>();
            var dpcMonitoringViewModel = _serviceProvider.GetService<IDpcMonitoringTabViewModel>();
            // Awaited in turn, so the DPC view model closes only after the general monitoring one
            // finishes.
            await monitoringViewModel.OnAppClosingAsync();
            await dpcMonitoringViewModel.OnAppClosingAsync();

            // Flush any pending column-width and window-placement saves before the process exits.
            ColumnWidths.FlushAll();
            WindowPlacement.FlushAll();

            // Save all options immediately.
            ManageOptions.SaveAll(true);

            System.Windows.Application.Current.Shutdown();
        }
    }
}
