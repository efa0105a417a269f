/*
 * Shows a window announcing the new version, filled in when its label loads, with an optional
 * changelog hyperlink opened in the default browser; both values come only from the constructor.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Authentication;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace AlmeVan
{
    /// <summary>
    /// Interaction logic for UpdateInfo.xaml
    /// </summary>
    public partial class UpdateInfo : Window
    {
        private readonly string _version;
        private readonly string _logLink;

        public UpdateInfo(string version, string logLink)
        {
            _version = version;
            _logLink = logLink;
            
            InitializeComponent();
        }

        private void UpdateWindowView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging any area that raises this event.
            DragMove();
        }

        private void Label_Loaded(object sender, RoutedEventArgs e)
        {
            lbl_message.Content = $"AlmeVan has been updated to v{_version}.";

            // With a null or empty link, NavigateUri stays unset; a non-absolute string would make
            // the Uri constructor throw.
            if (!string.IsNullOrEmpty(_logLink))
            {
                hyperLink.NavigateUri = new Uri(_logLink);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            e.Handled = true;
            
            // Shell execution hands the address to the system's default handler instead of
            // treating it as an executable path.
            var psi = new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
            
            Process.Start(psi);
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
