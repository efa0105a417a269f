/*
 * Checks the static HardwareAssemblyLog, closed over this test class, by pointing it at a unique
 * temporary file. Entries below the set level must not appear, and neither must entries written
 * before any file is configured. An exception's type and message must be written with its entry.
 * Clearing the path afterwards must leave the logger disabled.
 */
using CyvoMex.Core.Logging;
using HardwareAssemblyLog = CyvoMex.Hardware.Abstractions.Logging.HardwareAssemblyLog<CyvoMex.Tests.Abstractions.HardwareAssemblyLogTests>;

namespace CyvoMex.Tests.Abstractions;

public class HardwareAssemblyLogTests
{
    [Fact]
    public void Log_WritesEntriesAtOrAboveLevelToConfiguredFile()
    {
        // A fresh GUID folder keeps runs from sharing a file. The folder does not exist yet, so
        // the first write has to create it.
        string path = Path.Combine(Path.GetTempPath(), "cyvomex-tests-" + Guid.NewGuid().ToString("N"), "hardware.log");
        // This is written before ConfigureFilePath, so it must never reach the file.
        HardwareAssemblyLog.Warn("dropped before a file is set");
        try
        {
            HardwareAssemblyLog.ConfigureFilePath(path);
            HardwareAssemblyLog.LogLevel = LogLevel.Info;
            HardwareAssemblyLog.Debug("below the level");
            HardwareAssemblyLog.Warn("controller answered late");
            HardwareAssemblyLog.Error("read failed", new IOException("bus busy"));

            string text = File.ReadAllText(path);
            Assert.Contains("[WARN] controller answered late", text);
            Assert.Contains("[ERROR] read failed", text);
            Assert.Contains("System.IO.IOException: bus busy", text);
            Assert.DoesNotContain("below the level", text);
            Assert.DoesNotContain("dropped", text);
        }
        finally
        {
            // Resetting the path inside finally restores the static state even when an assertion
            // fails.
            HardwareAssemblyLog.ConfigureFilePath(null);
            if (File.Exists(path))
                Directory.Delete(Path.GetDirectoryName(path)!, recursive: true);
        }

        Assert.False(HardwareAssemblyLog.Logger!.IsEnabled);
    }
}
