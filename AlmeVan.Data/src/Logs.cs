/*
 * Appends repair output and registry clean-up results to text files.
 */
using System;
using System.IO;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data;

internal class Logs
{
    /// <summary>
    /// AppendAllText creates the file when it is absent and otherwise adds to its end, so repeated
    /// runs accumulate in one file.
    /// </summary>
    public static void RepairLogs(string path, RepairTabViewModel viewModel)
    {
        File.AppendAllText(path, viewModel.RepairResult);
    }

    public static void RepairLogs(string path, ToolsTabViewModel viewModel)
    {
        File.AppendAllText(path, viewModel.WinsxsResult);
    }

    public static void RegistryLogs()
    {
        // Each call writes a new file under logs in the app folder, named by the current time;
        // semicolons stand in for colons, which Windows file names can't contain. The logs folder
        // must exist, which CheckFolder ensures, or AppendAllText throws.
        var fileRef = Path.Combine(AppContext.BaseDirectory, "logs",
            "AlmeVan Registry Error Log " + DateTime.Now.ToString("yyyy-dd-M HH;mm;ss") + ".txt");

        File.AppendAllText(fileRef, App.AppData.RegError);
    }

    public static void RegistryDelLogs()
    {
        var fileRef = Path.Combine(AppContext.BaseDirectory, "logs",
            "AlmeVan Registry Deleted Keys Log " + DateTime.Now.ToString("yyyy-dd-M HH;mm;ss") + ".txt");

        File.AppendAllText(fileRef, App.AppData.RegDel);
    }
}
