using System.IO;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data
{
    internal class Logs
    {
        // Appends the repair result to the given file.
        public static void RepairLogs(string path, RepairTabViewModel viewModel) =>
            File.AppendAllText(path, viewModel.RepairResult);

        /// <summary>
        /// Same as the repair-tab overload, for the tools tab.
        /// </summary>
        public static void RepairLogs(string path, ToolsTabViewModel viewModel) =>
            File.AppendAllText(path, viewModel.RepairResult);

        // Writes to a timestamped file in the logs folder beside the executable.
        private static void WriteAutoLog(string name, string content)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "logs");
            // Appends into an existing logs folder; the name holds no characters Windows forbids,
            // using ';' for time separators, and its date order is year, day, month.
            File.AppendAllText(Path.Combine(dir, $"{name} {DateTime.Now:yyyy-dd-M HH;mm;ss}.txt"), content);
        }

        public static void RegistryLogs() =>
            WriteAutoLog("AlmeVan Registry Error Log", App.AppData.RegError);

        public static void RegistryDelLogs() =>
            WriteAutoLog("AlmeVan Registry Deleted Keys Log", App.AppData.RegDel);
    }
}
