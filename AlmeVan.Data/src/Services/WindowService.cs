/*
 * Opens the app's windows by resolving each view from the dependency injection container. It
 * records every window it shows in a dictionary keyed by the runtime type of the view's
 * DataContext. That key lets a view model close or scroll its own window by passing itself to
 * CloseWindow or LogScroll. It also keeps a second window for the same view model type from
 * opening while the first is recorded. Only CloseWindow removes an entry, so a type can be shown
 * again only after that call. ShowInfoWindow bypasses the dictionary and creates a new, untracked
 * window on each call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Theming;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Views;

namespace AlmeVan.Data.Services
{
    public class WindowService : IWindowService
    {
        private readonly IServiceProvider _serviceProvider;
        // Dictionary to track open windows, keyed by ViewModel type
        private readonly Dictionary<Type, Window> _openWindows = new Dictionary<Type, Window>();

        public WindowService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public void ShowLogWindow() => ShowWindow<LogsViewerView>();

        public void ShowFirstLaunchWindow() => ShowWindow<FirstLaunchView>(true);

        /// <summary>
        /// The callback runs before the window is shown, so the view model holds the update when
        /// the window first renders; if the DataContext is not an UpdateWindowViewModel the window
        /// opens without it.
        /// </summary>
        public void ShowUpdateWindow(AppUpdater.UpdateInfo update) => ShowWindow<UpdateWindowView>(window =>
        {
            var vm = window.DataContext as UpdateWindowViewModel;
            vm?.SetUpdate(update); // Set _updateData within the UpdateWindowViewModel instance
        });

        public void ShowInfoWindow(string message, string changeUrl = "")
        {
            var view = new UpdateInfoView(changeUrl, message);
            UiScale.Apply(view);
            view.Show();
        }

        public void ShowAppxWindow() => ShowWindow<AppX_WindowView>();

        public void ShowProcessWindow() => ShowWindow<TimerResolutionView>();

        public void ShowMainWindow() => ShowWindow<MainWindowView>();

        public void ShowOEMWindow() => ShowWindow<OEMWindowView>();

        public void ShowWuHideWindow() => ShowWindow<WuHideWindowView>();

        private void ShowWindow<T>(bool isDialog = false) where T : Window
        {
            // GetService returns null for an unregistered type, in which case nothing is shown or
            // recorded.
            T view = _serviceProvider.GetService<T>();
            if (view is null) return;
            // Check if window is already open
            Type viewModelType = view.DataContext.GetType();
            // When the key is already present, the newly resolved view is dropped without being
            // shown, and the existing window is left as it is.
            if (!_openWindows.ContainsKey(viewModelType))
            {
                _openWindows.Add(view.DataContext.GetType(), view);
                UiScale.Apply(view);
                // ShowDialog blocks this call until the window closes, while Show returns at once.
                if (isDialog)
                {
                    view.ShowDialog();
                }
                else
                {
                    view.Show();
                }
            }
        }

        private void ShowWindow<T>(Action<T> initialize, bool isDialog = false) where T : Window
        {
            T view = _serviceProvider.GetService<T>();
            if (view is null) return;

            Type viewModelType = view.DataContext.GetType();
            if (!_openWindows.ContainsKey(viewModelType))
            {
                initialize?.Invoke(view); // Initialize the view before showing it
                _openWindows.Add(view.DataContext.GetType(), view);
                UiScale.Apply(view);
                if (isDialog)
                {
                    view.ShowDialog();
                }
                else
                {
                    view.Show();
                }
            }
        }

        public void CloseWindow(object windowViewModel)
        {
            // Matching uses the exact runtime type, so the object passed must be the same type as
            // the window's DataContext, not a base or derived type.
            Type viewModelType = windowViewModel.GetType();
            if (_openWindows.TryGetValue(viewModelType, out Window? window))
            {
                // Close the window if it exists and remove it from the dictionary
                window?.Close();
                _openWindows.Remove(viewModelType);
            }
        }

        public void LogScroll(object windowViewModel)
        {
            if (_openWindows.TryGetValue(windowViewModel.GetType(), out Window? window))
            {
                // Only a log viewer model whose recorded window is a LogsViewerView is scrolled;
                // any other model is ignored. The ScrollViewer is searched for once and cached on
                // the model, so later calls skip the visual tree search.
                if (windowViewModel is LogViewerViewModel model)
                {
                    if (window is LogsViewerView view)
                    {
                        // Find vertical scroll
                        model.CurrentScroll ??= LogViewerViewModel.FindVisualChild<ScrollViewer>(view.LogCurrent);
                        // Scroll
                        model.CurrentScroll?.ScrollToBottom();
                    }
                }
            }
        }
    }
}
