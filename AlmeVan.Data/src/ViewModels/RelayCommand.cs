/*
 * Wraps view-model delegates as WPF ICommand objects so buttons can bind to them. Each constructor
 * stores exactly one execute delegate, and Execute checks the fields in a fixed order to find it.
 * Synchronous, one-parameter, two-parameter and Task-returning variants are supported.
 * Availability is refreshed through WPF's CommandManager rather than through per-command event
 * lists. Every exception thrown during execution, including one raised after an await, is caught,
 * logged as critical and shown to the user in a warning box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object, object> _executeWithTwoParameters;
        private readonly Action<object> _executeWithParameter;
        private readonly Action _executeWithoutParameter;
        private readonly Func<object, bool> _canExecute;
        private readonly Func<object, Task> _executeAsyncWithParameter;
        private readonly Func<Task> _executeAsyncWithoutParameter;

        /// <summary>
        /// Forwards subscriptions to CommandManager.RequerySuggested, so no handler list is kept
        /// here. Bound controls re-query CanExecute whenever WPF suggests it after input or focus
        /// changes, or when OnCanExecuteChanged forces it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<object, object> execute, Func<object, bool> canExecute = null)
        {
            _executeWithTwoParameters = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _executeWithParameter = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _executeWithoutParameter = execute ?? throw new ArgumentNullException(nameof(execute));
            // Adapts the parameterless predicate to the shared Func<object, bool> form, ignoring
            // the command parameter; with no predicate the command is always enabled.
            _canExecute = canExecute == null ? (_ => true) : _ => canExecute();
        }

        public RelayCommand(Func<object, Task> executeAsync, Func<object, bool> canExecute = null)
        {
            _executeAsyncWithParameter = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute;
        }

        public RelayCommand(Func<Task> executeAsync, Func<bool> canExecute = null)
        {
            _executeAsyncWithoutParameter = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute == null ? (_ => true) : _ => canExecute();
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means always enabled. This happens with the Action<object>,
            // Action<object, object> and Func<object, Task> constructors when no canExecute is
            // given.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// async void is what ICommand.Execute allows. Because every await sits inside the try, a
        /// fault from the awaited task lands in the catch instead of escaping to the dispatcher.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                if (_executeWithTwoParameters != null)
                {
                    // The bound CommandParameter must be exactly a Tuple<object, object>. Anything
                    // else, including null, raises ArgumentException, which the catch below
                    // reports like any other failure.
                    if (parameter is Tuple<object, object> parameters)
                    {
                        _executeWithTwoParameters(parameters.Item1, parameters.Item2);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter type", nameof(parameter));
                    }
                }
                else if (_executeWithParameter != null)
                {
                    _executeWithParameter(parameter);
                }
                else if (_executeWithoutParameter != null)
                {
                    _executeWithoutParameter();
                }
                else if (_executeAsyncWithParameter != null)
                {
                    await _executeAsyncWithParameter(parameter); // Invoke async method with parameter
                    // Only the async variants force a requery, so controls whose availability
                    // depends on the finished work are re-evaluated at once.
                    OnCanExecuteChanged(); // Update CanExecute state
                }
                else if (_executeAsyncWithoutParameter != null)
                {
                    await _executeAsyncWithoutParameter(); // Invoke async method without parameter
                    OnCanExecuteChanged(); // Update CanExecute state
                }
            }
            catch (Exception ex)
            {
                // A user action must never take down the application.
                ReportFailure(ex);
            }
        }

        /// <summary>
        /// Logs first and then shows a message box, each step in its own try. A failure in one step
        /// cannot skip the other or throw out of Execute.
        /// </summary>
        private static void ReportFailure(Exception ex)
        {
            try
            {
                NewLogs.AddCritical(LogEntry.ActionType.Tools,
                    $"Command failed: {ex.GetType().Name} — {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            catch
            {
                // Logging must never throw out of the exception handler.
            }

            try
            {
                // Invoke runs the message box on the UI thread even if Execute resumed on another
                // thread. When there is no running Application, the null checks skip the box.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow,
                        Loc.T("Common_CommandFailed") + Environment.NewLine + Environment.NewLine + ex.Message,
                        "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
            catch
            {
                // No dispatcher / shutting down — the log entry above still records the failure.
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested(); // Trigger UI to update command availability
        }
    }
}
