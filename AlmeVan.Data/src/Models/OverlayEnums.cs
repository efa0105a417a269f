namespace AlmeVan.Data.Models;

/// <summary>The screen corner the overlay sits in.</summary>
public enum OverlayCorner { TopLeft, TopRight, BottomLeft, BottomRight }

/// <summary>The key the overlay's process list is sorted by.</summary>
public enum OverlayProcessSort { Cpu, Gpu }

/// <summary>Which overlay draws: the WPF window or the Direct2D one.</summary>
public enum OverlayRenderer { Wpf, Direct2D }
