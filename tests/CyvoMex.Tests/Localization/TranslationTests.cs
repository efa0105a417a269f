/*
 * Checks the English text returned by the sensor-name and hardware-text translation tables. It
 * covers plain lookups, formatted and combined names, blank default text, boolean text, and an
 * undefined hardware-text key.
 */
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Tests.Localization;

public class TranslationTests
{
    [Fact]
    public void SensorNameTranslation_AnswersForwardFormattedAndBlankDefaultText()
    {
        Assert.Equal("Memory Clock", SensorNameTranslation.GetText(SensorNameKey.MemoryClock));
        // The DimmNumber text is formatted with the argument, so 2 gives "DIMM #2".
        Assert.Equal("DIMM #2", SensorNameTranslation.GetInvariantText(SensorNameKey.DimmNumber, 2));
        // CombinedName joins the given prefix and the Voltage text with one space.
        Assert.Equal("PMIC0 Voltage", new LocalizedSensorName(SensorNameKey.CombinedName, "PMIC0", SensorNameKey.Voltage).Text);
        // Default text made only of whitespace gives an empty string.
        Assert.Equal(string.Empty, SensorNameTranslation.GetTextByDefaultText("  "));
    }

    [Fact]
    public void HardwareTextTranslation_AnswersTextAndFallsBackToKeyName()
    {
        Assert.Equal("Module Part Number", HardwareTextTranslation.GetText(HardwareTextKey.ModulePartNumber));
        Assert.Equal("Yes", HardwareTextTranslation.GetBoolean(true));
        Assert.Equal("No", HardwareTextTranslation.GetInvariantText(HardwareTextKey.BooleanFalse));
        // 9999 is not a defined key, so the result falls back to the key's name, which is just the
        // number.
        Assert.Equal("9999", HardwareTextTranslation.GetText((HardwareTextKey)9999));
    }
}
