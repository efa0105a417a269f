/*
 * The main window: the tab strip, the selected tab's view and the header commands of
 * MainWindowViewModel. It is the application's MainWindow (owner of dialogs and of the overlay
 * hotkey), and its closing starts the program's shutdown through the messenger. The language,
 * theme and scale pickers keep their choice in the options, which the start applies.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Theming;

namespace AlmeVan.Data.Views;

public partial class MainWindowView : Window
{
    public MainWindowView(IMainWindowViewModel viewModel)
    {
        InitializeComponent();
        // WindowService reads DataContext as soon as the view is resolved.
        DataContext = viewModel;
        Application.Current.MainWindow = this;
    }

    private void Window_Closing(object? sender, CancelEventArgs e) => Messenger.Instance.AppIsClosing();

    private void Language_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (((ComboBox)sender).SelectedValue is string code) Loc.Instance.CurrentLanguage = code;
        App.AppData.Options.Language = Loc.Instance.CurrentLanguage;
    }

    private void Theme_Click(object sender, RoutedEventArgs e) => App.AppData.Options.Theme = Theme.Instance.Current;

    private void Scale_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (((ComboBox)sender).SelectedItem is string percent) UiScale.Instance.Percent = percent;
        App.AppData.Options.UiScale = UiScale.Instance.Scale;
    }
}

/// <summary>Shows a tab's HeaderText key in the current language; the second value is Loc's
/// CurrentLanguage, so the text follows a language switch.</summary>
public sealed class LocKeyConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
        values[0] is string key ? Loc.T(key) : string.Empty;

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
