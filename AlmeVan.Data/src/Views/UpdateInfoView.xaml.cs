/*
 * A borderless update dialog. When its label loads, it shows either a custom message or a
 * localized text with the assembly version. Given a change-log link, it also reveals the
 * change-log panel and fills it from ReleaseNotes.FetchAsync without blocking, while the hyperlink
 * opens the same link externally.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.Views
{
    public partial class UpdateInfoView : Window
    {
        private readonly string _logLink;
        private readonly string _customMessage;

        public UpdateInfoView(string logLink, string customMessage = null)
        {
            _logLink = logLink;
            _customMessage = customMessage;

            InitializeComponent();
        }

        private void UpdateWindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Label_Loaded(object sender, RoutedEventArgs e)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";
            lbl_message.Content = _customMessage ?? Loc.T("Upd_Updated", version);

            if (!string.IsNullOrEmpty(_logLink))
            {
                // _logLink must be an absolute URI string, since new Uri(string) throws on a
                // relative one.
                hyperLink.NavigateUri = new Uri(_logLink);
                changeLogTitle.Visibility = Visibility.Visible;
                changeLogBox.Visibility = Visibility.Visible;
                changeLogLink.Visibility = Visibility.Visible;
                tbChangeLog.Text = Loc.T("Upd_ChangeLogLoading");
                // Not awaited, so the window renders at once with the loading text. The await
                // inside LoadChangeLogAsync resumes on the UI thread, so it can set Text directly.
                _ = LoadChangeLogAsync(_logLink);
            }
        }

        private async System.Threading.Tasks.Task LoadChangeLogAsync(string url)
        {
            var markdown = await ReleaseNotes.FetchAsync(url);
            // A null, empty or whitespace result shows the unavailable text instead.
            tbChangeLog.Text = string.IsNullOrWhiteSpace(markdown)
                ? Loc.T("Upd_ChangeLogUnavailable")
                : markdown;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Handled stops the Hyperlink's own navigation. UseShellExecute must be true on .NET
            // for a URL to open in its default handler.
            e.Handled = true;
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
