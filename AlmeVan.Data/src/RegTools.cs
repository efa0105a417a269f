/*
 * Reads and toggles MSISupported for PCI device instances under
 * HKLM\SYSTEM\CurrentControlSet\Enum\PCI. Both methods walk the same path: device keys whose name
 * contains 10de, instance subkeys whose Service value is nvlddmkm, then Device
 * Parameters\Interrupt Management\MessageSignaledInterruptProperties. IsMSIEnabled only reads and
 * mirrors the result into the view model's MsiEnabled and MsiDisabled pair. ChangeStatusMSI flips
 * the setting and needs write access to HKLM. Neither method catches exceptions, so a failed
 * registry open or write reaches the caller.
 */
using Microsoft.Win32;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data;

internal class RegTools {
    /// <summary>
    /// The view model is set only when an MSISupported value is found; with several matching
    /// instances the last one read wins. Both flags are always set together so exactly one is true.
    /// </summary>
    public static void IsMSIEnabled(ToolsTabViewModel viewModel, bool log) {
        using var pciRoot = MyRegistry.OpenSubKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\PCI", false);
        if (pciRoot == null) return;

        foreach (var idKey in pciRoot.GetSubKeyNames()) {
            if (string.IsNullOrWhiteSpace(idKey)) continue;
            // Case-insensitive substring match on the device key name; other device keys are never
            // opened.
            if (!idKey.Contains("10de", StringComparison.OrdinalIgnoreCase)) continue;

            using var vendorKey = MyRegistry.OpenSubKey(pciRoot, idKey, false);
            if (vendorKey == null) continue;

            foreach (var subKey in vendorKey.GetSubKeyNames()) {
                if (string.IsNullOrWhiteSpace(subKey)) continue;
                using var instanceKey = vendorKey.OpenSubKey(subKey);
                if (instanceKey == null) continue;
                // A missing Service value reads as an empty string, so that instance is skipped.
                if (instanceKey.GetValue("Service", string.Empty) as string != "nvlddmkm") continue;

                using var msiKey = MyRegistry.OpenSubKey(vendorKey,
                    subKey + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties", false);
                // A missing properties key is logged as not enabled but leaves both view model
                // flags unchanged.
                if (msiKey == null) {
                    if (log)
                        NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI not Enabled for Nvidia GPU");
                    continue;
                }

                foreach (var value in msiKey.GetValueNames()) {
                    // Any value whose name contains msisupported, in any letter case, is treated
                    // as the setting.
                    if (!value.Contains("msisupported", StringComparison.OrdinalIgnoreCase)) continue;
                    // Compared as text, so a stored DWORD 1 matches "1"; 0 or any other value
                    // reads as disabled.
                    if (msiKey.GetValue(value, string.Empty).ToString() == "1") {
                        viewModel.MsiDisabled = false;
                        viewModel.MsiEnabled = true;
                        if (log) NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI is Enabled for Nvidia GPU");
                        // The enabled branch stops scanning values, while the disabled branch
                        // keeps going, so a later matching value can still switch the flags.
                        break;
                    }

                    viewModel.MsiEnabled = false;
                    viewModel.MsiDisabled = true;
                    if (log) NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI is Disabled for Nvidia GPU");
                }
            }
        }
    }

    /// <summary>
    /// Per matching instance: no properties key means create it and enable; a stored "1" means
    /// disable; any other stored value means enable. An instance whose properties key has no
    /// MSISupported value is left unchanged and nothing is logged.
    /// </summary>
    public static void ChangeStatusMSI() {
        using var pciRoot = MyRegistry.OpenSubKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\PCI", false);
        if (pciRoot == null) return;

        foreach (var idKey in pciRoot.GetSubKeyNames()) {
            if (string.IsNullOrWhiteSpace(idKey)) continue;
            if (!idKey.Contains("10de", StringComparison.OrdinalIgnoreCase)) continue;

            // The device key opens writable because the properties key may have to be created
            // under it.
            using var vendorKey = MyRegistry.OpenSubKey(pciRoot, idKey, true);
            if (vendorKey == null) continue;

            foreach (var subKey in vendorKey.GetSubKeyNames()) {
                if (string.IsNullOrWhiteSpace(subKey)) continue;
                using var instanceKey = vendorKey.OpenSubKey(subKey);
                if (instanceKey == null) continue;
                if (instanceKey.GetValue("Service", string.Empty) as string != "nvlddmkm") continue;

                using var msiKey = MyRegistry.OpenSubKey(vendorKey,
                    subKey + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties", true);
                if (msiKey == null) {
                    // Enabling always writes MessageNumberLimit 1 next to MSISupported 1.
                    using (var supportedKey = vendorKey.CreateSubKey(
                            subKey + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties"))
                        supportedKey.SetValue("MSISupported", 1, RegistryValueKind.DWord);
                    using (var limitKey = vendorKey.CreateSubKey(
                            subKey + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties"))
                        limitKey.SetValue("MessageNumberLimit", 1, RegistryValueKind.DWord);
                    NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI has been Enabled for Nvidia GPU");
                    continue;
                }

                foreach (var value in msiKey.GetValueNames()) {
                    if (string.IsNullOrWhiteSpace(value)) continue;
                    if (!value.Contains("msisupported", StringComparison.OrdinalIgnoreCase)) continue;

                    if (msiKey.GetValue(value, string.Empty).ToString() == "1") {
                        msiKey.SetValue("MSISupported", 0, RegistryValueKind.DWord);
                        // Disabling removes MessageNumberLimit; passing false means no error when
                        // it is already absent.
                        msiKey.DeleteValue("MessageNumberLimit", false);
                        NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI has been disabled for Nvidia GPU");
                        break;
                    } else {
                        // Reached for any stored value other than "1"; it does not break, so
                        // further matching values are visited too.
                        msiKey.SetValue("MSISupported", 1, RegistryValueKind.DWord);
                        msiKey.SetValue("MessageNumberLimit", 1, RegistryValueKind.DWord);
                        NewLogs.AddMessage(LogEntry.ActionType.Tools, "MSI has been Enabled for Nvidia GPU");
                    }
                }
            }
        }
    }
}
