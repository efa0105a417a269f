namespace AlmeVan.Data.Models;

/// <summary>How safe removing an AppX package is, as the AppX window rates it.</summary>
public enum AppXRemovalStatus { Unknown, Safe, Optional, Risky, Protected, UsedFramework }
