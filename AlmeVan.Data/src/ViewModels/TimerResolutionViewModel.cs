/*
 * Lists the processes running in the same Windows session as the app and lets the user turn off
 * timer-resolution throttling for the selected one through ProcessInformationWrapper. The list
 * lives in Items and is shown through its default collection view, so sorting is applied to the
 * view and survives refreshes that rebuild Items. Selecting a row drives both IsChangeEnabled and
 * the availability of the remove command. The view model listens for the application-closing
 * message and closes its own window through the injected window service.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data.ViewModels
{
    public class TimerResolutionViewModel : ViewModelBase, ITimerResolutionViewModel
    {
        private readonly IWindowService _windowService;
        private readonly int _sessionID;

        private ICollectionView _itemsView;
        public ICollectionView ItemsView
        {
            get => _itemsView;
            set
            {
                _itemsView = value;
                OnPropertyChanged(nameof(ItemsView));
            }
        }
        public ObservableCollection<TimerResolutionModel> Items { get; }

        private TimerResolutionModel _selectedItem;
        private bool _isChangeEnabled = false;

        private Process[] _processInfo;
        private bool _sortAscending = true;
        public TimerResolutionViewModel()
        {
            Items = new ObservableCollection<TimerResolutionModel>();
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            Process[] App = Process.GetProcessesByName("AlmeVan");
            if (App.Length != 0)
                _sessionID = Process.GetCurrentProcess().SessionId;
            else
                _sessionID = 0;
            foreach (Process p in App)
                p.Dispose();
            GetProcess();
        }
        public TimerResolutionViewModel(IWindowService windowService)
        {
            Messenger.Instance.AppClosing += OnCloseWindow;
            _windowService = windowService;
            Items = new ObservableCollection<TimerResolutionModel>();
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            // The session comes from the current process when a process named AlmeVan is found. If
            // none is found, session 0 is used, and only processes in session 0 are listed.
            Process[] App = Process.GetProcessesByName("AlmeVan");
            if (App.Length != 0)
                _sessionID = Process.GetCurrentProcess().SessionId;
            else
                _sessionID = 0;
            foreach (Process p in App)
                p.Dispose();
            // Runs before the commands are created, so the list is already filled when the window
            // first binds.
            GetProcess();

            // CanExecuteRemoveProcess is re-evaluated on each CommandManager requery, so the
            // button follows SelectedItem without explicit notifications.
            RemoveProcessCommand = new RelayCommand(ExecuteRemoveProcess, CanExecuteRemoveProcess);
            RefreshProcessCommand = new RelayCommand(GetProcess);
            CloseWindowCommand = new RelayCommand(OnCloseWindow);
            SortCommand = new RelayCommand(ExecuteSortByName);
        }

        public ICommand DragMoveCommand { get; }
        public ICommand SortCommand { get; }
        public ICommand CloseWindowCommand { get; }
        public ICommand RemoveProcessCommand { get; private set; }
        public ICommand RefreshProcessCommand { get; private set; }
        public TimerResolutionModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    // Keeps IsChangeEnabled equal to whether a row is selected; setting the
                    // selection to null disables it.
                    IsChangeEnabled = _selectedItem != null;
                }
            }
        }
        public bool IsChangeEnabled
        {
            get => _isChangeEnabled;
            set
            {
                if (_isChangeEnabled != value)
                {
                    _isChangeEnabled = value;
                    OnPropertyChanged(nameof(IsChangeEnabled));
                }
            }
        }
        private void OnCloseWindow()
        {
            // Unsubscribing first stops the Messenger singleton from keeping this instance alive.
            // It also keeps a later AppClosing message from closing the window a second time.
            Messenger.Instance.AppClosing -= OnCloseWindow;
            _windowService.CloseWindow(this);
        }

        private void GetProcess()
        {
            // Takes a snapshot of all processes. Rows are not updated as processes start or exit
            // until the next refresh.
            _processInfo = Process.GetProcesses();
            // Clearing and refilling Items keeps the same collection object, so the view and its
            // sort descriptions stay in place.
            Items.Clear();

            foreach (Process p in _processInfo)
            {
                if (p.SessionId == _sessionID)
                {
                    Items.Add(new TimerResolutionModel { Id = p.Id, Name = p.ProcessName });
                }
            }

            foreach (Process p in _processInfo)
                p.Dispose();
        }

        private void ExecuteRemoveProcess()
        {
            if (SelectedItem != null)
            {
                // The wrapper's bool result decides which message is logged and shown. The Id
                // comes from the last refresh, so the process may have exited since then.
                if (ProcessInformationWrapper.Disable_Ignore_Timer_Resolution(SelectedItem.Id))
                {
                    NewLogs.AddMessage(LogEntry.ActionType.Tools, "Disabling Timer Resolution Throttling for '" + SelectedItem.Name + " (ID : " + SelectedItem.Id.ToString() + ")' was successful");
                    System.Windows.MessageBox.Show("Disabling Timer Resolution Throttling for '" + SelectedItem.Name + " (ID : " + SelectedItem.Id.ToString() + ")'  was successful");
                }
                else
                {
                    NewLogs.AddMessage(LogEntry.ActionType.Tools, "Disabling Timer Resolution Throttling for '" + SelectedItem.Name + " (ID : " + SelectedItem.Id.ToString() + ")' has failed");
                    System.Windows.MessageBox.Show("Disabling Timer Resolution Throttling for '" + SelectedItem.Name + " (ID : " + SelectedItem.Id.ToString() + ")' has failed");
                }
            }
        }
        public void ExecuteSortByName(object parameter)
        {
            if (!(parameter is string propertyName) || string.IsNullOrEmpty(propertyName))
                return;

            // For example, the first click on Name adds Ascending. The next click flips
            // _sortAscending to false and sorts Descending. A click on Id then flips it back and
            // sorts Id Ascending, because the direction flag is shared across properties.
            if (ItemsView.SortDescriptions.Any())
            {
                _sortAscending = !_sortAscending;
                ItemsView.SortDescriptions.Clear();
                ItemsView.SortDescriptions.Add(new SortDescription(propertyName, _sortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
            }
            else
            {
                ItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }
        }
        private bool CanExecuteRemoveProcess()
        {
            // Below build 10240 of version 10, the command is always disabled, whatever is
            // selected.
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240))
                return false;

            return SelectedItem != null;
        }
    }
}
