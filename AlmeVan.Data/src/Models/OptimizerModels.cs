/*
 * Describes optimization entries and the state saved for them. RegEdit is an immutable record of
 * one registry value: hive, path, name, kind, the data to write and the default data.
 * OptimizationItem carries a fixed id and category, localizable texts, risk, mechanism, service
 * start values, task paths and registry edits, and re-raises its text properties whenever the UI
 * language changes. OptimizerSettings persists the restore-point choice and the ids of applied
 * items.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AlmeVan.Data.Localization;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models;

/// <summary>
/// One registry value edit performed by an optimization, together with the value's default data.
/// </summary>
public sealed class RegEdit
{
    /// <summary>
    /// All values are set only here; Data and DefaultData are untyped objects that go together with
    /// Kind.
    /// </summary>
    public RegEdit(RegHive hive, string path, string name, RegistryValueKind kind, object? data, object? defaultData)
    {
        Hive = hive;
        Path = path;
        Name = name;
        Kind = kind;
        Data = data;
        DefaultData = defaultData;
    }

    public RegHive Hive { get; }
    public string Path { get; }
    public string Name { get; }
    public RegistryValueKind Kind { get; }
    public object? Data { get; }
    public object? DefaultData { get; }
}

public sealed class OptimizationItem : ViewModelBase
{
    public OptimizationItem()
    {
        // When Loc.CurrentLanguage changes, every translated property is re-raised so that
        // bindings read it again through Loc.T; other property changes are ignored.
        Loc.Instance.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(Loc.CurrentLanguage)) return;
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Warning));
            OnPropertyChanged(nameof(HasWarning));
            OnPropertyChanged(nameof(RiskLabel));
            OnPropertyChanged(nameof(StateLabel));
        };
    }

    private bool _isApplied;
    private string? _nameRaw;
    private string? _descRaw;
    private string? _warningRaw;

    public string Id { get; init; } = default!;          // machine key, never localized
    public OptPillar Pillar { get; init; }
    public string Category { get; init; } = default!;    // category tag, never localized
    /// <summary>
    /// The raw key is stored and translated on every read, so a language switch shows up without
    /// resetting the item.
    /// </summary>
    public string Name { get => Loc.T(_nameRaw); init => _nameRaw = value; }
    public string Description { get => Loc.T(_descRaw); init => _descRaw = value; }
    /// <summary>
    /// A null or empty raw warning reads as null, not as an empty translation; HasWarning uses the
    /// same test.
    /// </summary>
    public string? Warning { get => string.IsNullOrEmpty(_warningRaw) ? null : Loc.T(_warningRaw); init => _warningRaw = value; }
    public OptRisk Risk { get; init; }
    public OptMechanism Mechanism { get; init; }
    public bool RequiresReboot { get; init; }

    public string? ServiceName { get; init; }
    public int TargetStart { get; init; } = 3;           // 3 = demand start
    public bool DefaultDelayed { get; init; }
    /// <summary>
    /// DefaultStart also defaults to 3, the same value as TargetStart.
    /// </summary>
    public int DefaultStart { get; init; } = 3;

    public IReadOnlyList<string> TaskPaths { get; init; } = [];

    public IReadOnlyList<RegEdit> RegEdits { get; init; } = [];

    public bool IsApplied
    {
        get => _isApplied;
        set
        {
            // StateLabel is derived from _isApplied, so it is re-raised only when SetProperty
            // reports a change.
            if (SetProperty(ref _isApplied, value))
                OnPropertyChanged(nameof(StateLabel));
        }
    }

    public string StateLabel => _isApplied ? Loc.T("Opt_StateApplied") : Loc.T("Opt_StateDefault");

    /// <summary>
    /// A Risk value not listed here gives an empty label, and RiskColor falls back to grey.
    /// </summary>
    public string RiskLabel => Risk switch
    {
        OptRisk.None => Loc.T("Opt_Risk_Safe"),
        OptRisk.Low => Loc.T("Opt_Risk_Low"),
        OptRisk.Situational => Loc.T("Opt_Risk_Situational"),
        _ => ""
    };

    public string RiskColor => Risk switch
    {
        OptRisk.None => "#69B9AC",
        OptRisk.Low => "#FFD083",
        OptRisk.Situational => "#FFB066",
        _ => "#FF888888"
    };

    public bool HasWarning => !string.IsNullOrEmpty(_warningRaw);
}

public class OptimizerSettings : ViewModelBase
{
    private bool _createRestorePoint = true;

    public bool CreateRestorePoint { get => _createRestorePoint; set { _createRestorePoint = value; OnPropertyChanged(nameof(CreateRestorePoint)); } }
    /// <summary>
    /// A plain list with no change notification; items are matched by Id.
    /// </summary>
    public List<string> AppliedItemIds { get; set; } = new();
}
