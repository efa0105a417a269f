/*
 * How safe removing a Store package is, by its package name (Package.Id.Name). The AppX window
 * rates frameworks, resource and system-signed packages itself and asks here for the rest:
 * - Safe: preinstalled extras that nothing else needs;
 * - Optional: apps a user may want, which remove cleanly and come back from the Store;
 * - Risky: packages other parts of Windows lean on (the Store, the app installer, security);
 * - Protected: parts of the shell, sign-in and settings that Windows needs to work.
 * A name the catalog does not hold is Unknown.
 */
using AlmeVan.Data.Models;

namespace AlmeVan.Data
{
    public static class AppXCatalog
    {
        private static readonly Dictionary<string, AppXRemovalStatus> Ratings = new(StringComparer.OrdinalIgnoreCase);

        static AppXCatalog()
        {
            Add(AppXRemovalStatus.Safe,
                "Microsoft.BingNews", "Microsoft.BingWeather", "Microsoft.BingSearch", "Microsoft.GetHelp", "Microsoft.Getstarted",
                "Microsoft.MicrosoftOfficeHub", "Microsoft.MicrosoftSolitaireCollection", "Microsoft.MixedReality.Portal",
                "Microsoft.People", "Microsoft.SkypeApp", "Microsoft.WindowsFeedbackHub", "Microsoft.WindowsMaps",
                "Microsoft.ZuneMusic", "Microsoft.ZuneVideo", "Microsoft.3DBuilder", "Microsoft.Microsoft3DViewer",
                "Microsoft.Todos", "Microsoft.PowerAutomateDesktop", "Clipchamp.Clipchamp", "MicrosoftCorporationII.QuickAssist",
                "Microsoft.YourPhone", "MicrosoftTeams", "MSTeams", "Microsoft.549981C3F5F10", "Microsoft.OutlookForWindows",
                "Microsoft.Wallet", "Microsoft.Messaging", "Microsoft.OneConnect", "Microsoft.Print3D");
            Add(AppXRemovalStatus.Optional,
                "Microsoft.WindowsCalculator", "Microsoft.Windows.Photos", "Microsoft.WindowsCamera", "Microsoft.WindowsAlarms",
                "Microsoft.WindowsSoundRecorder", "Microsoft.WindowsNotepad", "Microsoft.Paint", "Microsoft.MSPaint",
                "Microsoft.ScreenSketch", "Microsoft.MicrosoftStickyNotes", "microsoft.windowscommunicationsapps",
                "Microsoft.WindowsTerminal", "Microsoft.GamingApp", "Microsoft.XboxApp", "Microsoft.XboxGamingOverlay",
                "Microsoft.XboxGameOverlay", "Microsoft.XboxSpeechToTextOverlay", "Microsoft.Xbox.TCUI",
                "Microsoft.HEIFImageExtension", "Microsoft.WebpImageExtension", "Microsoft.VP9VideoExtensions",
                "Microsoft.WebMediaExtensions", "Microsoft.RawImageExtension", "Microsoft.HEVCVideoExtension");
            Add(AppXRemovalStatus.Risky,
                "Microsoft.WindowsStore", "Microsoft.StorePurchaseApp", "Microsoft.DesktopAppInstaller", "Microsoft.SecHealthUI",
                "Microsoft.XboxIdentityProvider", "Microsoft.Windows.DevHome", "Microsoft.MicrosoftEdge.Stable",
                "Microsoft.WidgetsPlatformRuntime", "MicrosoftWindows.Client.WebExperience");
            Add(AppXRemovalStatus.Protected,
                "Microsoft.Windows.ShellExperienceHost", "Microsoft.Windows.StartMenuExperienceHost", "Microsoft.Windows.Search",
                "MicrosoftWindows.Client.CBS", "MicrosoftWindows.Client.Core", "Microsoft.AAD.BrokerPlugin",
                "Microsoft.AccountsControl", "Microsoft.Windows.CloudExperienceHost", "Microsoft.Windows.ContentDeliveryManager",
                "windows.immersivecontrolpanel", "Microsoft.Windows.SecHealthUI", "Microsoft.LockApp", "Microsoft.Windows.LockApp",
                "Microsoft.Windows.OOBENetworkConnectionFlow", "Microsoft.Windows.OOBENetworkCaptivePortal",
                "Microsoft.Windows.PeopleExperienceHost", "Microsoft.Windows.XGpuEjectDialog", "Microsoft.Win32WebViewHost",
                "Microsoft.Windows.Apprep.ChxApp", "Microsoft.Windows.AssignedAccessLockApp", "Microsoft.Windows.CapturePicker",
                "Microsoft.Windows.NarratorQuickStart", "Microsoft.Windows.ParentalControls", "Microsoft.Windows.PinningConfirmationDialog",
                "Microsoft.Windows.CallingShellApp", "Microsoft.ECApp", "Microsoft.CredDialogHost", "Microsoft.BioEnrollment",
                "Windows.CBSPreview", "windows.PrintDialog", "Microsoft.UI.Xaml.CBS", "MicrosoftWindows.UndockedDevKit");
        }

        private static void Add(AppXRemovalStatus status, params string[] names)
        {
            foreach (var name in names)
                Ratings[name] = status;
        }

        /// <summary>The rating of a package name; Unknown for a name the catalog does not hold.</summary>
        public static AppXRemovalStatus Lookup(string packageName) =>
            !string.IsNullOrEmpty(packageName) && Ratings.TryGetValue(packageName, out var status) ? status : AppXRemovalStatus.Unknown;
    }
}
