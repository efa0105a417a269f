/*
 * Code-behind for the tools tab. On Loaded it reads registry keys, the update task folder and the
 * detected GPU name, then sets toggles, visibility and view-model status from them. Its click
 * handlers write those settings back, either directly or through Tools, EdgeRemover,
 * CreateProcessAsSystem and view-model commands. Most handlers cast DataContext to
 * ToolsTabViewModel, so that view model must be assigned before the control loads or any click
 * arrives. The shared App.AppData.InitialGlobalTimerChecked flag is cleared in the constructor and
 * set at the end of CheckKey, and it gates the global timer handler until the first registry read
 * is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using AlmeVan.Data.Theming;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data.Views
{
    public partial class ToolsTabView : UserControl
    {
        /// <summary>
        /// Builds a looping brush pulse that goes from the hover token color to the info-press
        /// token color over one second and back, so a full cycle takes two seconds. The Colors
        /// arguments are the defaults passed to Theme.TokenColor.
        /// </summary>
        private static ColorAnimation PulseAnimation()
        {
            var pulse = new ColorAnimation
            {
                From = Theme.TokenColor("Button.Face.Hover", Colors.LightGray),
                To = Theme.TokenColor("Button.Info.Press", Colors.LightSkyBlue),
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = true,
                Duration = TimeSpan.FromSeconds(1)
            };
            return pulse;
        }

        public ToolsTabView()
        {
            // Cleared before InitializeComponent so that Unchecked_GlobalTimerResolutionRequests
            // writes nothing until CheckKey has synced the checkbox from the registry.
            App.AppData.InitialGlobalTimerChecked = false;
            InitializeComponent();
            cbDriveLetter.SelectedIndex = 0;
        }

        private void Btn_CMD_Click(object sender, RoutedEventArgs e)
        {
            CreateProcessAsSystem.RunAsSystemUser(Environment.SystemDirectory + "\\cmd.exe");
        }

        private async void Btn_RemoveEdge_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Checking first on the UI thread avoids asking for confirmation when there is nothing
            // to unlock; the worker's result can still come back as NotInstalled.
            if (!EdgeRemover.IsInstalled())
            {
                MessageBox.Show(Loc.T("Edge_NotInstalled"), "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The dialog defaults to No, so only an explicit Yes goes on to the unlock.
            if (MessageBox.Show(Loc.T("Edge_UnlockConfirm"), "AlmeVan",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }
            // The button stays disabled while the unlock runs on the thread pool, so it can't be
            // started twice; the finally block re-enables it even if the task throws.
            if (btn != null) btn.IsEnabled = false;
            try
            {
                var result = await System.Threading.Tasks.Task.Run(EdgeRemover.UnlockEdgeUninstall);
                switch (result)
                {
                    case EdgeRemover.Result.Unlocked:
                        NewLogs.AddMessage(LogEntry.ActionType.Tools, "Edge uninstall unlocked (device region set to France).");
                        MessageBox.Show(Loc.T("Edge_Unlocked"), "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case EdgeRemover.Result.NotInstalled:
                        MessageBox.Show(Loc.T("Edge_NotInstalled"), "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    // Any result other than Unlocked or NotInstalled is treated as a failure and
                    // logged as a warning.
                    default:
                        NewLogs.AddWarning(LogEntry.ActionType.Tools, "Edge uninstall unlock failed (device region not changed).");
                        MessageBox.Show(Loc.T("Edge_UnlockFailed"), "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                }
            }
            finally
            {
                if (btn != null) btn.IsEnabled = true;
            }
        }

        private void Btn_Empty_Standby_List_Click(object sender, RoutedEventArgs e)
        {
            Tools.EmptyStandbyList();
        }

        private void Btn_HyberOFF_Click(object sender, RoutedEventArgs e)
        {
            Tools.FastStartup(false);
        }

        private void Btn_HyberON_Click(object sender, RoutedEventArgs e)
        {
            Tools.FastStartup(true);
        }

        private void ToggleFastStartup_Click(object sender, RoutedEventArgs e)
        {
            // By the time Click fires, the ToggleButton has already flipped IsChecked, so the new
            // state is passed on; a null IsChecked counts as off.
            Tools.FastStartup(toggleFastStartup.IsChecked == true);
        }

        private void ToggleMpo_Click(object sender, RoutedEventArgs e)
        {
            // On writes the DWORD OverlayTestMode as 5, which is the value CheckMpo treats as on;
            // off removes the value.
            var on = toggleMpo.IsChecked == true;
            // Any exception, such as missing write access to HKLM, is swallowed; the toggle then
            // shows the clicked state until the next Loaded re-reads it through CheckMpo.
            try
            {
                if (on)
                {
                    using var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\Dwm", true);
                    key?.SetValue("OverlayTestMode", 5, RegistryValueKind.DWord);
                }
                else
                {
                    using var key = MyRegistry.OpenSubKey(Registry.LocalMachine,
                        @"SOFTWARE\Microsoft\Windows\Dwm", true);
                    // Passing false for throwOnMissingValue makes turning off an already-absent
                    // value a no-op.
                    key?.DeleteValue("OverlayTestMode", false);
                }
            }
            catch
            {
            }
        }

        private void ToggleContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if DataContext is not a ToolsTabViewModel; both
            // commands receive a null parameter.
            var viewModel = (ToolsTabViewModel)DataContext;
            if (toggleContextMenu.IsChecked == true)
                viewModel.BtnWin11ContextMenuEnable.Execute(null);
            else
                viewModel.BtnWin11ContextMenuDisable.Execute(null);
        }

        private void Btn_Regedit_Click(object sender, RoutedEventArgs e)
        {
            CreateProcessAsSystem
                .RunAsSystemUser(Environment.GetEnvironmentVariable("windir") + "\\regedit.exe");
        }

        private void Btn_systemON_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ToolsTabViewModel)DataContext;
            Tools.SystemProtection(true, viewModel);
        }

        private void Btn_systemOFF_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ToolsTabViewModel)DataContext;
            Tools.SystemProtection(false, viewModel);
        }

        private void ToggleSystemProtection_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ToolsTabViewModel)DataContext;
            // Reads IsChecked from the sender because that toggle has no x:Name;
            // Tools.SystemProtection is also given the view model.
            Tools.SystemProtection(((ToggleButton)sender).IsChecked == true, viewModel);
        }

        private async void Btn_Winsxs_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ToolsTabViewModel)DataContext;
            var tools = new Tools();
            // A fresh brush is assigned to the bound WinsxsAnimeBackground property and then
            // animated, so the button pulses while the cleanup is awaited.
            viewModel.WinsxsAnimeBackground = Theme.TokenBrush("Button.Face.Hover", Colors.LightGray);
            viewModel.WinsxsAnimeBackground.BeginAnimation(SolidColorBrush.ColorProperty, PulseAnimation());
            await tools.WinsxsCleanup(viewModel);
            // Clearing the animation with null returns the brush to its unanimated color once
            // WinsxsCleanup completes.
            viewModel.WinsxsAnimeBackground.BeginAnimation(SolidColorBrush.ColorProperty, null);
        }

        private void CheckKey()
        {
            var keyName = @"SYSTEM\CurrentControlSet\Control\Session Manager\kernel";
            var valueName = @"GlobalTimerResolutionRequests";
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key != null)
                    {
                        // Only an exact value of 1 checks the box, and a missing value or any
                        // other number leaves the checkbox as it was. A non-numeric value makes
                        // Convert.ToInt32 throw, which lands in the message box below.
                        var value = key.GetValue(valueName);
                        if (value != null)
                        {
                            int keyValue = Convert.ToInt32(value);
                            checkBox_GlobalTimerResolutionRequests.IsChecked = (keyValue == 1);
                        }
                        key.Close();
                    } 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Set after the read whether or not it succeeded, which enables the Unchecked handler
            // from then on.
            App.AppData.InitialGlobalTimerChecked = true;
        }

        private void Checked_GlobalTimerResolutionRequests(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ticking turns the requests on (the value 1 that CheckKey reads as ticked). Unlike the
            // Unchecked handler, this one runs regardless of InitialGlobalTimerChecked, so CheckKey's
            // tick writes back the 1 it has just read.
            Tools.GlobalTimerResolution(true);
        }

        private void Unchecked_GlobalTimerResolutionRequests(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unticking deletes the value (the default, off). Ignored until CheckKey has finished,
            // so an uncheck during setup writes nothing.
            if (App.AppData.InitialGlobalTimerChecked)
            {
                Tools.GlobalTimerResolution(false);
            }
        }

        private void MSIVisibility()
        {
            // Case-insensitive substring match on the detected GPU name. When it fails, the MSI
            // controls stay collapsed and the "No compatible GPU" text stays visible, as the XAML
            // sets them.
            if (!App.AppData.SysInfo.GpuName.Contains("nvidia", StringComparison.OrdinalIgnoreCase))
            {
                NewLogs.AddMessage(LogEntry.ActionType.Tools, "No Nvidia GPU detected for MSI");
                return;
            }

            radioMsiON.Visibility = Visibility.Visible;
            radioMsiOFF.Visibility = Visibility.Visible;
            txt_reboot.Visibility = Visibility.Visible;
            noGPU.Visibility = Visibility.Collapsed;
        }

        private void ScrollV_Loaded(object sender, RoutedEventArgs e)
        {
            scrollV.ScrollToTop();
        }

        private void CheckFastStartup()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\Power");
                // The ?? falls back to HibernateEnabledDefault only when HibernateEnabled is
                // absent. For example, no HibernateEnabled and a default of 1 gives checked, while
                // HibernateEnabled 0 gives unchecked whatever the default is.
                var enabled = key?.GetValue("HibernateEnabled") ??
                              key?.GetValue("HibernateEnabledDefault");
                toggleFastStartup.IsChecked = enabled != null &&
                                              Convert.ToInt32(enabled) == 1;
            }
            catch
            {
                // A missing key reaches the null check instead of this catch; the catch covers
                // read errors and non-numeric values.
                toggleFastStartup.IsChecked = false;
            }
        }

        private void CheckMpo()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\Dwm");
                var value = key?.GetValue("OverlayTestMode");
                // Checked only for exactly 5, the value ToggleMpo_Click writes.
                toggleMpo.IsChecked = value != null && Convert.ToInt32(value) == 5;
            }
            catch
            {
                toggleMpo.IsChecked = false;
            }
        }

        private void CheckContextMenu()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\CLSID\{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}\InprocServer32");
                // The presence of this per-user key alone marks the classic menu as on; none of
                // its values are read.
                toggleContextMenu.IsChecked = key != null;
            }
            catch
            {
                toggleContextMenu.IsChecked = false;
            }
        }

        private void CheckRestore()
        {
            var viewModel = (ToolsTabViewModel)DataContext;

            using (var key = MyRegistry.OpenSubKey(Registry.LocalMachine,
                       @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore", false))
            {
                if (key != null)
                {
                    // Read as text with an empty default, so a missing value skips every update
                    // below.
                    var restoreActive = key.GetValue("RPSessionInterval", string.Empty).ToString();
                    if (!string.IsNullOrWhiteSpace(restoreActive))
                    {
                        // Tested by character rather than as a number, and '1' is tested first. So
                        // "10" counts as enabled, and a value with neither digit leaves the status
                        // unchanged.
                        if (restoreActive.Contains('1'))
                        {
                            // Written only when the status string changes, so repeated loads don't
                            // reassign anything; RestoreOnEnable and RestoreOffEnable are always
                            // set to opposite values.
                            if (viewModel.RestoreStatus != "Status_Enabled")
                            {
                                viewModel.RestoreStatus = "Status_Enabled";
                                viewModel.RestoreOnEnable = false;
                                viewModel.RestoreOffEnable = true;
                            }
                        }
                        else if (restoreActive.Contains('0'))
                        {
                            if (viewModel.RestoreStatus != "Status_Disabled")
                            {
                                viewModel.RestoreStatus = "Status_Disabled";
                                viewModel.RestoreOnEnable = true;
                                viewModel.RestoreOffEnable = false;
                            }
                        }
                    }
                }
            }
        }

        private void TexBox_Repair_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest output in view as the cleanup appends text.
            textBox_Winsxs.ScrollToEnd();
        }

        private void CheckStatus()
        {
            CheckReboot();
            CheckRestore();
        }

        private void CheckReboot()
        {
            var updateOrchestrator = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                @"System32\Tasks\Microsoft\Windows\UpdateOrchestrator");

            // A subdirectory of the UpdateOrchestrator task folder whose name starts with "Reboot"
            // sets IsOn to false. Without one, IsOn is left as it was and is never set to true
            // here.
            if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240) &&
                Directory.Exists(updateOrchestrator))
            {
                var viewModel = (ToolsTabViewModel)DataContext;

                var rebootTask = Directory.EnumerateDirectories(updateOrchestrator, "Reboot*",
                        SearchOption.TopDirectoryOnly)
                    .Any();
                if (rebootTask) viewModel.IsOn = false;
            }
        }

        /// <summary>
        /// In WPF this runs each time the tab is loaded into the visual tree, so all controls are
        /// re-synced from the system whenever the tab is shown again. CheckKey runs last and leaves
        /// InitialGlobalTimerChecked set.
        /// </summary>
        private void ToolsTabView_Loaded(object sender, RoutedEventArgs e)
        {
            CheckStatus();
            MSIVisibility();
            CheckFastStartup();
            CheckMpo();
            CheckContextMenu();
            CheckKey();
        }
    }
}
