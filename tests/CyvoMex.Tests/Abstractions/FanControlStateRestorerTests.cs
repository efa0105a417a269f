/*
 * Checks that FanControlStateRestorer records fan modes with TryCapture and reapplies them through
 * an IFanControlController with TryRestore. TestFanControl reports a fixed mode, duty and
 * supported-mode list. RecordingController logs each call as ID:mode and returns a settable result
 * so that failures can be forced. The cases show restores running newest capture first and
 * matching fans by ID regardless of case. An entry is dropped once restored, while failed or
 * absent entries are kept for a later call.
 */
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Monitoring;

namespace CyvoMex.Tests.Abstractions;

public class FanControlStateRestorerTests
{
    /// <summary>
    /// supportedModes is empty unless given. Only the Curve fan lists its mode, and Automatic and
    /// ManualDuty captures succeed without being listed.
    /// </summary>
    private sealed class TestFanControl(string id, FanControlMode mode, double? manualDuty = null, params FanControlMode[] supportedModes) : IFanControl
    {
        public string ID { get; } = id;
        public FanControlMode CurrentMode { get; } = mode;
        public double? ManualDutyPercent { get; } = manualDuty;
        public double? CurrentDutyPercent => null;
        public bool CanSetManualDuty => true;
        public bool CanSetAutomaticMode => true;
        public IReadOnlyCollection<FanControlMode> SupportedModes { get; } = supportedModes;
    }

    private sealed class RecordingController : IFanControlController
    {
        public List<string> Calls { get; } = [];
        /// <summary>
        /// Every recorded call returns this value; set it to false to make restores fail.
        /// </summary>
        public bool Succeed { get; set; } = true;

        public bool TrySetManualFanDutyPercent(IFanControl control, int dutyPercent) => Record($"{control.ID}:Manual:{dutyPercent}");
        public bool TrySetAutomaticFanControl(IFanControl control) => Record($"{control.ID}:Automatic");
        public bool TrySetFanControlMode(IFanControl control, FanControlMode mode) => Record($"{control.ID}:{mode}");

        private bool Record(string call)
        {
            Calls.Add(call);
            return Succeed;
        }
    }

    [Fact]
    public void TryRestore_RestoresNewestFirstThroughController()
    {
        var restorer = new FanControlStateRestorer();
        var fan1 = new TestFanControl("Fan1", FanControlMode.ManualDuty, 46.5);
        var fan2 = new TestFanControl("Fan2", FanControlMode.Automatic);
        var fan3 = new TestFanControl("Fan3", FanControlMode.Curve, null, FanControlMode.Curve);
        Assert.True(restorer.TryCapture(fan1));
        Assert.True(restorer.TryCapture(fan2));
        Assert.True(restorer.TryCapture(fan3));
        // A second capture of the same ID in other case does not replace the first, so Fan1 is
        // still restored to its manual duty below.
        Assert.True(restorer.TryCapture(new TestFanControl("fan1", FanControlMode.Automatic)));
        var controller = new RecordingController();

        // Fan1 was recreated with the same ID; it is still found.
        Assert.True(restorer.TryRestore(controller, [fan3, fan2, new TestFanControl("FAN1", FanControlMode.Off)]));

        // The order is newest capture first, and the 46.5% duty arrives as the integer 46.
        Assert.Equal(["Fan3:Curve", "Fan2:Automatic", "FAN1:Manual:46"], controller.Calls);
        controller.Calls.Clear();
        // Restored entries are dropped, so a second call issues nothing and still returns true.
        Assert.True(restorer.TryRestore(controller, [fan1]));
        Assert.Empty(controller.Calls);
    }

    [Fact]
    public void TryRestore_KeepsFailedAndAbsentControlsForLaterAttempt()
    {
        var restorer = new FanControlStateRestorer();
        var fan1 = new TestFanControl("Fan1", FanControlMode.Automatic);
        var fan2 = new TestFanControl("Fan2", FanControlMode.Automatic);
        restorer.TryCapture(fan1);
        restorer.TryCapture(fan2);
        var controller = new RecordingController { Succeed = false };

        // The failing Fan1 call and the absent Fan2 both make the result false.
        Assert.False(restorer.TryRestore(controller, [fan1]));

        controller.Succeed = true;
        controller.Calls.Clear();
        Assert.True(restorer.TryRestore(controller, [fan1, fan2]));
        // Both entries survived the failed attempt and are now restored newest first.
        Assert.Equal(["Fan2:Automatic", "Fan1:Automatic"], controller.Calls);
    }

    [Fact]
    public void TryCapture_RejectsModesTheControlCannotRestore()
    {
        var restorer = new FanControlStateRestorer();

        // Off is refused, a manual duty of NaN is refused, and null returns false instead of
        // throwing.
        Assert.False(restorer.TryCapture(new TestFanControl("Fan1", FanControlMode.Off)));
        Assert.False(restorer.TryCapture(new TestFanControl("Fan2", FanControlMode.ManualDuty, double.NaN)));
        Assert.False(restorer.TryCapture(null!));
    }
}
