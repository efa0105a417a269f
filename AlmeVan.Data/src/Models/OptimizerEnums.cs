namespace AlmeVan.Data.Models;

/// <summary>The optimizer tab's sections; every item belongs to one.</summary>
public enum OptPillar { Latency, Memory, Privacy, Advanced }

/// <summary>How risky an item is (Opt_Risk_* labels).</summary>
public enum OptRisk { None, Low, Situational }

/// <summary>What an item changes: registry values, a service's start type, or scheduled tasks.</summary>
public enum OptMechanism { Registry, Service, Task }

/// <summary>The registry root a RegEdit writes under.</summary>
public enum RegHive { LocalMachine, CurrentUser }
