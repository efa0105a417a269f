/*
 * TryCapture records each control's mode, plus the duty for manual mode, at most once per control.
 * TryRestore replays those records newest-first through a controller against the current control
 * list, then keeps only the failures for a later attempt and reports whether every one succeeded.
 * One lock guards the record list, and a flag stops new captures while a restore is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;

namespace CyvoMex.Hardware.Abstractions.Monitoring;

/// <summary>
/// Captures external fan-control state before CyvoMex changes a control and restores
/// it when monitoring stops.
/// </summary>
public sealed class FanControlStateRestorer
{
    private readonly object _syncRoot = new object();
    private readonly List<FanControlRestoreState> _states = new List<FanControlRestoreState>();
    /// <summary>
    /// Set only while TryRestore is replaying. During that time TryCapture reports success without
    /// recording, so clearing the list in TryRestore's finally block loses no new capture.
    /// </summary>
    private Boolean _restoring;

    /// <summary>
    /// Records the current control mode once per control instance.
    /// </summary>
    public Boolean TryCapture(IFanControl control)
    {
        if (control == null)
            return false;

        lock (_syncRoot)
        {
            // A control counts as already captured if it is the same object or has the same ID
            // ignoring case. The first captured state wins, and later calls return true without
            // overwriting it.
            if (_restoring || _states.Any(state => ReferenceEquals(state.Control, control) ||
                                                   (!String.IsNullOrWhiteSpace(control.ID) &&
                                                    String.Equals(state.Control.ID, control.ID, StringComparison.OrdinalIgnoreCase))))
            {
                return true;
            }

            Int32? dutyPercent = null;
            switch (control.CurrentMode)
            {
                case FanControlMode.ManualDuty:
                    // The requested manual duty is preferred, and the measured duty is the
                    // fallback. Capture fails when the control cannot take a manual duty or
                    // neither value is a finite number.
                    Double? currentDuty = control.ManualDutyPercent ?? control.CurrentDutyPercent;
                    if (!control.CanSetManualDuty || !currentDuty.HasValue ||
                        Double.IsNaN(currentDuty.Value) || Double.IsInfinity(currentDuty.Value))
                    {
                        return false;
                    }

                    // The duty is rounded with Math.Round's default round-to-even rule and clamped
                    // to 0..100: 47.6 gives 48, 46.5 gives 46 and 130 gives 100.
                    dutyPercent = Math.Min(100, Math.Max(0, (Int32)Math.Round(currentDuty.Value)));
                    break;

                case FanControlMode.Automatic:
                    if (!control.CanSetAutomaticMode)
                        return false;
                    break;

                case FanControlMode.Curve:
                case FanControlMode.Off:
                    // Curve and Off are recorded only if the control lists that mode among its
                    // supported modes.
                    if (control.SupportedModes == null || !control.SupportedModes.Contains(control.CurrentMode))
                        return false;
                    break;

                default:
                    return false;
            }

            _states.Add(new FanControlRestoreState(control, control.CurrentMode, dutyPercent));
            return true;
        }
    }

    /// <summary>
    /// Restores captured modes in reverse order. Failed restorations remain captured.
    /// </summary>
    public Boolean TryRestore(IFanControlController controller, IEnumerable<IControl> controls)
    {
        if (controller == null)
            throw new ArgumentNullException(nameof(controller));
        if (controls == null)
            throw new ArgumentNullException(nameof(controls));

        // Targets are looked up in the caller's current control list, first by reference and then
        // by case-insensitive ID. A control object recreated with the same ID therefore still gets
        // its state back.
        IFanControl[] availableControls = controls.OfType<IFanControl>().ToArray();
        FanControlRestoreState[] snapshot;
        List<FanControlRestoreState> failed = new List<FanControlRestoreState>();
        lock (_syncRoot)
        {
            snapshot = _states.ToArray();
            // The list is copied and the flag is set under the lock, and the controller calls then
            // run outside it.
            _restoring = true;
        }

        Boolean allRestored = true;
        try
        {
            // The newest capture is restored first, so states are put back in the reverse of the
            // order they were captured.
            for (Int32 i = snapshot.Length - 1; i >= 0; i--)
            {
                FanControlRestoreState state = snapshot[i];
                IFanControl target = availableControls.FirstOrDefault(item => ReferenceEquals(item, state.Control)) ??
                                     availableControls.FirstOrDefault(item => !String.IsNullOrWhiteSpace(state.Control.ID) &&
                                                                              String.Equals(item.ID, state.Control.ID, StringComparison.OrdinalIgnoreCase));
                // A control that is absent now stays captured for a later TryRestore.
                if (target == null)
                {
                    allRestored = false;
                    failed.Add(state);
                    continue;
                }

                try
                {
                    if (!Restore(controller, target, state))
                    {
                        allRestored = false;
                        failed.Add(state);
                    }
                }
                catch
                {
                    // An exception from the controller is swallowed and treated the same as a
                    // failed restore.
                    allRestored = false;
                    failed.Add(state);
                }
            }
        }
        finally
        {
            lock (_syncRoot)
            {
                // Only the failed entries survive; successful ones are forgotten. They were
                // collected newest first, so they are put back in capture order.
                failed.Reverse();
                _states.Clear();
                _states.AddRange(failed);
                _restoring = false;
            }
        }

        return allRestored;
    }

    private static Boolean Restore(IFanControlController controller, IFanControl control, FanControlRestoreState state)
    {
        switch (state.Mode)
        {
            case FanControlMode.ManualDuty:
                // Manual mode needs the recorded duty, and TryCapture always stores one for this
                // mode.
                return state.DutyPercent.HasValue && controller.TrySetManualFanDutyPercent(control, state.DutyPercent.Value);
            case FanControlMode.Automatic:
                return controller.TrySetAutomaticFanControl(control);
            case FanControlMode.Curve:
            case FanControlMode.Off:
                return controller.TrySetFanControlMode(control, state.Mode);
            default:
                return false;
        }
    }

    /// <summary>
    /// Immutable record of one captured control and its mode, plus the rounded duty for manual mode
    /// only.
    /// </summary>
    private sealed class FanControlRestoreState
    {
        public FanControlRestoreState(IFanControl control, FanControlMode mode, Int32? dutyPercent)
        {
            Control = control;
            Mode = mode;
            DutyPercent = dutyPercent;
        }

        public IFanControl Control { get; }
        public FanControlMode Mode { get; }
        public Int32? DutyPercent { get; }
    }
}
