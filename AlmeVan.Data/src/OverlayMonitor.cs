/*
 * Samples CPU and GPU sensors from a LibreHardwareMonitor Computer into one OverlaySample per
 * call. Read refreshes CPU and GPU hardware through the private Visitor unless
 * Monitoring.LoopActive is set. It then folds CPU sensors into totals by normalized name and turns
 * each GPU into a GpuRead via ReadGpu. Every card is kept in _lastGpus for DescribeGpus, which
 * reflects only the latest Read and is empty before the first one. PickGpu chooses the single card
 * that fills the sample's GPU fields.
 */
using LibreHardwareMonitor.Hardware;

namespace AlmeVan.Data;

/// <summary>
/// Lit les capteurs CPU et GPU pour l'overlay gaming (minimaliste).
/// </summary>
public sealed class OverlayMonitor
{
    private readonly Computer _computer;
    private readonly Visitor _visitor;
    private List<GpuRead> _lastGpus = new();

    /// <summary>
    /// The Computer is passed in, not created here; Read locks on that instance while updating,
    /// which serializes only against other code locking the same object.
    /// </summary>
    public OverlayMonitor(Computer computer) { _computer = computer; _visitor = new Visitor(); }

    /// <summary>
    /// Lit un échantillon. <paramref name="preferredGpuName"/> = nom de la carte souhaitée
    /// par l'utilisateur (choix manuel) — prioritaire sur l'heuristique de charge.
    /// </summary>
    public OverlaySample Read(string? preferredGpuName = null)
    {
        ComputerGate.EnsureOpen(_computer);
        // The hardware refresh runs here only when Monitoring.LoopActive is false; otherwise
        // sensors are read as they currently stand.
        if (!Monitoring.LoopActive) lock (_computer) _computer.Accept(_visitor);

        float? cpuTotal = null, cpuPackage = null, cpuCoresMax = null, cpuPower = null;
        var cores = new List<float>();
        var coreNames = new List<string>();
        string? gpuName = null; float? gpuLoad = null, gpuTemp = null, gpuClk = null, gpuPwr = null, gpuVram = null, gpuVramTot = null, gpuHot = null;

        var gpus = new List<GpuRead>(2);
        foreach (var h in _computer.Hardware)
        {
            if (h.HardwareType == HardwareType.Cpu)
            {
                foreach (var s in h.Sensors)
                {
                    // A leading "CPU " is stripped, so "CPU Total" and "CPU Package" compare as
                    // "Total" and "Package".
                    var n = CpuNorm(s);
                    if (s.SensorType == SensorType.Load)
                    {
                        // Per-core loads and their names are added together, so cores[i] pairs
                        // with coreNames[i]. Core sensors without a value are skipped for both
                        // lists.
                        if (Eq(n, "Total")) cpuTotal = s.Value;
                        else if (n.StartsWith("Core #", StringComparison.OrdinalIgnoreCase) && s.Value is { } cl) { cores.Add(cl); coreNames.Add(n); }
                    }
                    else if (s.SensorType == SensorType.Temperature)
                    {
                        if (Eq(n, "Package") || Eq(n, "Core (Tctl/Tdie)") || Eq(n, "Cores"))
                        {
                            // The first matching sensor fills the slot, then Package or Core
                            // (Tctl/Tdie) overwrite it, so Cores is used only when neither exists.
                            // With Cores at 60 then Package at 65 the result is 65; with Cores
                            // alone it stays 60.
                            if (cpuPackage == null) cpuPackage = s.Value;
                            if (Eq(n, "Package") || Eq(n, "Core (Tctl/Tdie)")) cpuPackage = s.Value;
                        }
                    }
                    else if (s.SensorType == SensorType.Clock)
                    {
                        // Keeps the highest clock among sensors whose normalized name starts with
                        // Core: cores at 4200 and 4800 give 4800.
                        if (n.StartsWith("Core", StringComparison.OrdinalIgnoreCase) && s.Value is { } t && (cpuCoresMax == null || t > cpuCoresMax)) cpuCoresMax = t;
                    }
                    else if (s.SensorType == SensorType.Power)
                    {
                        // « CPU Package » = puissance (W) du package. La température du package est
                        // déjà capturée ci-dessus via SensorType.Temperature ; ne pas la confondre.
                        if (Eq(n, "Package")) cpuPower = s.Value;
                    }
                }
            }
            else if (h.HardwareType is HardwareType.GpuNvidia or HardwareType.GpuAmd or HardwareType.GpuIntel)
            {
                gpus.Add(ReadGpu(h));
            }
        }

        // Garde TOUTES les cartes dans _lastGpus (pour la liste du panel), même si on
        // n'en retient qu'une comme source pour le bandeau.
        _lastGpus = gpus;
        // A preferred name that matches no card falls back to the automatic choice without notice.
        var primary = PickGpu(gpus, preferredGpuName);
        if (primary is not null)
        {
            // Load falls back to the highest 3D engine load when the card has no GPU Core load
            // sensor.
            gpuName = primary.Name; gpuLoad = primary.Load ?? primary.Load3d; gpuTemp = primary.Temp; gpuHot = primary.HotSpot;
            gpuClk = primary.Clock; gpuPwr = primary.Power;
            gpuVram = primary.VramUsedMb; gpuVramTot = primary.VramTotalMb;
        }

        return new OverlaySample(cpuTotal, cpuPackage, cpuCoresMax, cpuPower,
            gpuName, gpuLoad, gpuTemp, gpuClk, gpuPwr, gpuVram, gpuVramTot,
            cores.ToArray(), coreNames.ToArray(), gpuHot, gpus.Count);
    }

    /// <summary>Toutes les cartes lues (toutes marques, toutes sources) — pour la liste du panel.</summary>
    public List<string> DescribeGpus()
    {
        var list = new List<string>(_lastGpus.Count);
        // Uses the same load fallback as Read, so the panel list and the banner show the same
        // figure.
        foreach (var g in _lastGpus)
            list.Add($"  {g.Name} [{(g.Discrete ? "dédiée" : "intégrée")}] charge {Fmt(g.Load ?? g.Load3d)}% · temp {Fmt(g.Temp)}°C · hot spot {Fmt(g.HotSpot)}°C · VRAM {Fmt(g.VramUsedMb)}/{Fmt(g.VramTotalMb)} Mo · {Fmt(g.Power)} W");
        return list;
    }

    /// <summary>
    /// Rounds to whole units, and a missing reading shows as a dash rather than 0, so an absent
    /// sensor is not mistaken for idle.
    /// </summary>
    private static string Fmt(float? v) => v.HasValue ? v.Value.ToString("F0") : "—";

    /// <summary>Lit la télémétrie GPU de n'importe quelle marque. Les capteurs non exposés
    /// restent null pour que PickGpu ne fausse pas le score.</summary>
    private static GpuRead ReadGpu(IHardware hw)
    {
        // Every non-Intel GPU counts as discrete, which PickGpu uses to break near-ties.
        var g = new GpuRead { Name = hw.Name, Discrete = hw.HardwareType != HardwareType.GpuIntel };
        foreach (var s in hw.Sensors)
        {
            switch (s.SensorType)
            {
                case SensorType.Load:
                    // Load3d keeps the maximum over all sensors ending in " 3D": engines at 12 and
                    // 57 give 57.
                    if (Is(s, "GPU Core")) g.Load = s.Value;
                    else if (s.Name.EndsWith(" 3D", StringComparison.OrdinalIgnoreCase) && s.Value is { } l3 && (g.Load3d == null || l3 > g.Load3d)) g.Load3d = l3;
                    break;
                case SensorType.Temperature:
                    if (Is(s, "GPU Core")) g.Temp = s.Value;
                    else if (Is(s, "GPU Hot Spot")) g.HotSpot = s.Value;
                    break;
                case SensorType.Clock:
                    if (Is(s, "GPU Core")) g.Clock = s.Value;
                    break;
                case SensorType.Power:
                    // Because of ??=, the first of the three power names encountered wins,
                    // whichever order the card lists them.
                    if (Is(s, "GPU Package") || Is(s, "GPU Power") || Is(s, "GPU PPT")) { g.Power ??= s.Value; }
                    break;
                case SensorType.SmallData:
                    // Used memory keeps the first match, while the total is overwritten by any
                    // later match.
                    if (Is(s, "GPU Memory Used") || Is(s, "D3D Dedicated Memory Used")) { g.VramUsedMb ??= s.Value; }
                    else if (Is(s, "GPU Memory Total")) g.VramTotalMb = s.Value;
                    break;
            }
        }
        // Cards without a core temperature report the hot spot in its place.
        g.Temp ??= g.HotSpot;
        return g;
    }

    /// <summary>
    /// Choisit la carte source. Avec un seul GPU → celui-ci.
    /// Avec plusieurs :
    ///  - si l'utilisateur a choisi une carte (preferredGpuName) → c'est elle ;
    ///  - sinon (auto) : la carte la plus occupée (écart de plus de 5 points). À égalité,
    ///    la dédiée gagne sur l'intégrée.
    /// </summary>
    private static GpuRead? PickGpu(List<GpuRead> gpus, string? preferredGpuName)
    {
        if (gpus.Count == 0) return null;
        // A single card is returned even if its name differs from the preferred name.
        if (gpus.Count == 1) return gpus[0];
        if (!string.IsNullOrEmpty(preferredGpuName))
            foreach (var g in gpus)
                if (Eq(g.Name, preferredGpuName)) return g;
        GpuRead? best = null;
        foreach (var g in gpus)
        {
            var l = g.Load ?? g.Load3d ?? 0f;
            var bl = best == null ? -1f : best.Load ?? best.Load3d ?? 0f;
            // A card replaces the current best if it is busier by more than 5 points, or within 5
            // points and discrete while the best is integrated. Integrated at 44 then discrete at
            // 40 picks the discrete card; integrated at 50 then discrete at 40 keeps the
            // integrated one. Cards with no load count as 0.
            if (best == null || l > bl + 5f || (Math.Abs(l - bl) <= 5f && g.Discrete && !best.Discrete))
                best = g;
        }
        return best;
    }

    private static bool Is(ISensor s, string name) => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
    private static bool Eq(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);
    private static string CpuNorm(ISensor s) => s.Name.StartsWith("CPU ", StringComparison.OrdinalIgnoreCase) ? s.Name[4..] : s.Name;
    /// <summary>
    /// A null member means the card exposes no such sensor, which is what lets the fallbacks in
    /// Read, ReadGpu and PickGpu apply.
    /// </summary>
    private sealed class GpuRead {
        public string? Name { get; set; }
        public bool Discrete { get; set; }
        public float? Load { get; set; }
        public float? Load3d { get; set; }
        public float? Temp { get; set; }
        public float? HotSpot { get; set; }
        public float? Clock { get; set; }
        public float? Power { get; set; }
        public float? VramUsedMb { get; set; }
        public float? VramTotalMb { get; set; }
    }
    private sealed class Visitor : IVisitor
    {
        public void VisitComputer(IComputer computer) => computer.Traverse(this);
        /// <summary>
        /// Only CPU and GPU hardware are updated by this visitor; other hardware in the Computer is
        /// left as it was.
        /// </summary>
        public void VisitHardware(IHardware hardware) { if (hardware.HardwareType is HardwareType.Cpu or HardwareType.GpuNvidia or HardwareType.GpuAmd or HardwareType.GpuIntel) hardware.Update(); }
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }
}
