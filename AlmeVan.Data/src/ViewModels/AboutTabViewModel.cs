/*
 * Supplies the fixed content of the About tab as get-only values. These are a header image pack
 * URI, a header text string, the application version and a multi-line description. The values
 * never change after construction, so none of the properties raise change notifications even
 * though the class derives from the view-model base.
 */
using System;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.ViewModels
{
    public class AboutTabViewModel : ViewModelBase, IAboutTabViewModel
    {
        #region Auto Properties
        /// <summary>
        /// A WPF pack URI that points at an image resource compiled into the application assembly.
        /// </summary>
        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Info.png";

        /// <summary>
        /// Returned as this literal string and not translated here; any lookup happens wherever the
        /// value is consumed.
        /// </summary>
        public string HeaderText
        {
            get;
        } = "Nav_About";

        /// <summary>
        /// Read once from App.AppData when this view model is constructed, so a later change to
        /// that value is not reflected here.
        /// </summary>
        public string Version { get; } = App.AppData.Version;

        /// <summary>
        /// Built by concatenating lines with Environment.NewLine so the line breaks match the
        /// platform. It lists the features, a usage warning, credits and third-party license notes,
        /// and is meant for a read-only display.
        /// </summary>
        public string AboutText { get; } = "Contoso Tools (AlmeVan) :" + Environment.NewLine + Environment.NewLine +
                                            "- Clean unused Registry keys." + Environment.NewLine +
                                            "- Remove temporary Files from Windows, Current user and Browsers to free some space." + Environment.NewLine +
                                            "- Repair Windows corrupted system files." + Environment.NewLine +
                                            "- Multiple search options for Registry and File Cleaning." + Environment.NewLine +
                                            "- Monitor hardware sensors with an option to export the readings as a JSON file." + Environment.NewLine +
                                            Environment.NewLine +
                                            " *** WARNING ***" + Environment.NewLine +
                                            " Use at your own RISK." + Environment.NewLine +
                                            " AlmeVan should not delete important Registry keys, but a backup is never a bad idea." + Environment.NewLine +
                                            " The 'Tools' section is for Advanced Users." + Environment.NewLine +
                                            Environment.NewLine +
                                            " ----------------------------" + Environment.NewLine +
                                            " Coders : Dev One, Dev Two" + Environment.NewLine +
                                            " Tester : Tester One" + Environment.NewLine +
                                            " Logo by Artist One" + Environment.NewLine +
                                            " Icon Design by Artist Two" + Environment.NewLine +
                                            Environment.NewLine +
                                            "Third-Party Libraries:" + Environment.NewLine +
                                            "AlmeVan uses LibreHardwareMonitor for hardware sensor monitoring." + Environment.NewLine +
                                            "LibreHardwareMonitor is licensed under the Mozilla Public License 2.0 (MPL 2.0)." + Environment.NewLine +
                                            "Copyright (c) 2025 LibreHardwareMonitor Authors." + Environment.NewLine +
                                            "Source: https://github.com/LibreHardwareMonitor/LibreHardwareMonitor" + Environment.NewLine +
                                            "License: https://github.com/LibreHardwareMonitor/LibreHardwareMonitor/blob/master/LICENSE";
        #endregion
    }
}
