using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;

namespace CyvoMex.Tests.Abstractions;

public class HardwareInformationTests
{
    [Theory]
    [InlineData(" ", HardwareInformationKind.Text, "", "informationID")]
    [InlineData("Speed", HardwareInformationKind.Number, " ", "rawValue")]
    [InlineData("Ranks", HardwareInformationKind.Integer, "", "rawValue")]
    public void Constructor_RejectsBlankIDAndNumbersWithoutRawValue(string id, HardwareInformationKind kind, string rawValue, string parameter)
    {
        var exception = Assert.Throws<ArgumentException>(() => new HardwareInformation(id, "Name", "Category", kind, "2", rawValue));
        Assert.Equal(parameter, exception.ParamName);
    }

    [Fact]
    public void ListNode_DropsNullChildren_AndRawValueFallsBackToValue()
    {
        var child = new HardwareInformation("Type", "Type", "Memory", HardwareInformationKind.Text, "DDR5");
        var list = new HardwareInformation("Module", "Module", "Memory", new IHardwareInformation[] { child, null! }, "DIMM 1");

        Assert.Equal(HardwareInformationKind.List, list.InformationKind);
        Assert.Same(child, Assert.Single(list.Children));
        Assert.Equal("DDR5", child.RawValue);
    }
}
