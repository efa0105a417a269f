/*
 * Decides whether the foreground window belongs to a game worth overlaying, and offers helpers for
 * placing and labelling the overlay. Detect runs a fixed chain of cheap rejections first: no
 * window, the shell window, a system or own pid, a non-fullscreen window, a shell process name, or
 * a caller exclusion. Only then does it use the costlier signals: the caller's presenting check,
 * or else the process's summed dedicated GPU memory read from performance counters.
 * TryGetClientRectOnScreen gives the screen area to draw in, DetectApi labels the graphics API
 * from loaded modules, and ForegroundProcessName reports the foreground process unfiltered. Every
 * public method absorbs exceptions and returns its empty result.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data;

/// <summary>
/// Détecte si un jeu est au premier plan pour afficher l'overlay.
///
/// Deux niveaux de détection :
///  1. FORTE confiance — l'appelant signale que le process présente des images
///     (<c>isPresenting</c>) : overlay immédiat.
///  2. HEURISTIQUE — sinon, VRAM process > 150 Mo.
///
/// Sans <c>allowWindowed</c>, seule une fenêtre couvrant tout son moniteur est retenue.
/// Les processes du shell Windows et ceux exclus par l'appelant sont ignorés.
/// </summary>
public sealed class OverlayGameDetector
{
    /// <summary>
    /// Compared against ReadVramMb with a strict less-than, so a process at exactly 150.0 passes.
    /// </summary>
    private const double VramThresholdMb = 150.0;

    // tolérance (px) pour considérer une fenêtre comme plein écran (cadre/DWM sub-pixel)
    private const int BorderTolerancePx = 2;

    // ---- Win32 user32 -------------------------------------------------------

    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] private static extern nint GetShellWindow();
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint hWnd, out uint pid);
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint hWnd, out RECT rect);
    [DllImport("user32.dll")] private static extern nint MonitorFromWindow(nint hWnd, uint flags);
    [DllImport("user32.dll")] private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO info);
    [DllImport("user32.dll")] private static extern bool GetClientRect(nint hWnd, out RECT rect);
    [DllImport("user32.dll")] private static extern bool ClientToScreen(nint hWnd, ref POINT point);
    /// <summary>
    /// Makes MonitorFromWindow return the nearest monitor rather than zero for a window off every
    /// screen, so the zero check in IsFullscreen only catches a failed call.
    /// </summary>
    private const uint MONITOR_DEFAULTTONEAREST = 2;

    // Processes du shell Windows (toujours au premier plan quand le bureau est affiché)
    // → aucun overlay. L'overlay ne doit jamais s'afficher quand on interagit avec
    // l'Explorer ou les masques de verrouillage.
    private static readonly string[] ExcludedProcesses =
        { "explorer", "dwm", "lockapp", "searchhost" };

    /// <summary>
    /// Layout must match the Win32 MONITORINFO, and Size has to hold the struct size before
    /// GetMonitorInfo is called, which IsFullscreen does with Marshal.SizeOf.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MONITORINFO
    {
        public int Size;
        public RECT Monitor;
        public RECT Work;
        public uint Flags;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>Rectangle Win32 (coordonnées en pixels).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    // ---- API ----------------------------------------------------------------

    /// <summary>
    /// Détecte le jeu au premier plan. Sans <paramref name="allowWindowed"/>, la fenêtre
    /// doit couvrir tout son moniteur.
    ///
    /// Deux niveaux :
    ///  - <paramref name="isPresenting"/> : un process qui présente → overlay immédiat,
    ///    sans attendre la VRAM.
    ///  - sinon, VRAM &gt; 150 Mo.
    ///
    /// Retourne (pid, processName, hwnd) ; (0, null, 0) s'il n'y a pas de jeu.
    /// </summary>
    public (int pid, string? name, nint hwnd) Detect(bool allowWindowed, Func<int, bool>? isPresenting = null, Func<string, bool>? isExcluded = null)
    {
        // Exceptions from the Win32 calls and from the isPresenting or isExcluded callbacks all
        // end in the catch and are reported as no game.
        try
        {
            var hwnd = GetForegroundWindow();
            // The shell window is the desktop itself, so focusing the desktop never counts as a
            // game.
            if (hwnd == 0 || hwnd == GetShellWindow()) return (0, null, 0);

            GetWindowThreadProcessId(hwnd, out var pidU);
            var pid = (int)pidU;
            // Pids 0 through 4 are rejected, which covers the idle and System processes, and
            // windows of this app never qualify.
            if (pid <= 4 || pid == Environment.ProcessId) return (0, null, 0);

            // Les modes windowed (Chrome hors-fullscreen, Steam, etc.) déclencheraient
            // un overlay parasite → refus si non plein écran.
            if (!allowWindowed && !IsFullscreen(hwnd)) return (0, null, 0);

            // The name lookup comes after the fullscreen test, so windowed apps are dropped
            // without querying the process. A process that has exited or cannot be opened yields
            // null and is rejected.
            var name = GetProcessName(pid);
            if (name is null) return (0, null, 0);

            // Refuse les processes du shell Windows — explorer reste le fg quand
            // l'utilisateur clique sur le bureau ou interagit avec la barre des tâches.
            foreach (var n in ExcludedProcesses)
                if (name.Equals(n, StringComparison.OrdinalIgnoreCase))
                    return (0, null, 0);

            // Refuse les processes exclus par l'appelant (par ex. ceux de l'app elle-même).
            if (isExcluded != null && isExcluded(name))
                return (0, null, 0);

            // Forte confiance : l'appelant signale que le process présente.
            if (isPresenting != null && isPresenting(pid))
                return (pid, name, hwnd);

            // Heuristique : VRAM du process.
            if (ReadVramMb(pid) < VramThresholdMb) return (0, null, 0);
            // Reached only when no presenting signal fired and the summed VRAM is at least the
            // threshold: 180 MB passes, while 120 MB returns the empty tuple.
            return (pid, name, hwnd);
        }
        catch { return (0, null, 0); }
    }

    /// <summary>Rectangle écran de la ZONE CLIENT d'une fenêtre (pas le cadre). L'overlay est rendu dans l'espace client : il couvre alors exactement l'intérieur du jeu, barre de titre exclue, et ne recouvre plus ses boutons système. En fullscreen pur, client == fenêtre, donc rien ne change ; en borderless/windowed, il n'empiète plus sur la barre de titre.</summary>
    public static bool TryGetClientRectOnScreen(nint hwnd, out RECT rect)
    {
        rect = default;
        try
        {
            // Client coordinates start at 0,0, so converting the two corners to screen space is
            // enough to place the whole area.
            if (hwnd == 0 || !GetClientRect(hwnd, out var c)) return false;
            var tl = new POINT { X = c.Left, Y = c.Top };
            var br = new POINT { X = c.Right, Y = c.Bottom };
            if (!ClientToScreen(hwnd, ref tl) || !ClientToScreen(hwnd, ref br)) return false;
            rect = new RECT { Left = tl.X, Top = tl.Y, Right = br.X, Bottom = br.Y };
            // A zero-size or inverted client area is reported as failure even after a successful
            // conversion, so callers never get an empty rectangle with true.
            return rect.Right > rect.Left && rect.Bottom > rect.Top;
        }
        catch { return false; }
    }

    /// <summary>Vrai si la fenêtre couvre la totalité de son moniteur (exclusif et borderless, avec une tolérance de quelques pixels pour les bords/DWM).</summary>
    private static bool IsFullscreen(nint hwnd)
    {
        if (!GetWindowRect(hwnd, out var wr)) return false;
        var mon = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
        if (mon == 0) return false;
        var mi = new MONITORINFO { Size = Marshal.SizeOf<MONITORINFO>() };
        if (!GetMonitorInfo(mon, ref mi)) return false;
        var m = mi.Monitor;
        const int tol = BorderTolerancePx;
        // Each edge may fall short of the monitor by up to two pixels. On a 1920x1080 monitor at
        // 0,0, a window from 1,1 to 1919,1079 counts, while one ending at y=1040 does not, since
        // 1040 < 1078. Windows larger than the monitor also pass.
        return wr.Left <= m.Left + tol && wr.Top <= m.Top + tol &&
               wr.Right >= m.Right - tol && wr.Bottom >= m.Bottom - tol;
    }

    /// <summary>Nom du process au premier plan. Null s'il est indéterminé.</summary>
    public static string? ForegroundProcessName()
    {
        try
        {
            var hwnd = GetForegroundWindow();
            if (hwnd == 0) return null;
            GetWindowThreadProcessId(hwnd, out var pidU);
            // Same low-pid rejection as Detect, but the shell, own-process, exclusion and
            // fullscreen filters are not applied here.
            if (pidU <= 4) return null;
            return GetProcessName((int)pidU);
        }
        catch { return null; }
    }

    private static string? GetProcessName(int pid)
    {
        // The using releases the Process handle, and a pid that no longer exists throws and
        // becomes null.
        try { using var p = System.Diagnostics.Process.GetProcessById(pid); return p.ProcessName; }
        catch { return null; }
    }

    /// <summary>Détermine l'API graphique d'un jeu via ses DLLs chargées : d3d9 → DX9, d3d11 → DX11, d3d12 → DX12, vulkan-1 → Vulkan, opengl32 → OpenGL. Null si non déterminée.</summary>
    public static string? DetectApi(int pid)
    {
        try
        {
            using var p = System.Diagnostics.Process.GetProcessById(pid);
            var hasD3D9 = false;
            var hasD3D11 = false;
            var hasD3D12 = false;
            var hasVulkan = false;
            var hasVulkanIcd = false;
            var hasOpenGL = false;
            // Reading Modules can throw, for instance when access to the process is denied; the
            // outer catch turns that into null.
            foreach (System.Diagnostics.ProcessModule m in p.Modules)
            {
                var n = m.ModuleName;
                if (n.Equals("d3d9.dll", StringComparison.OrdinalIgnoreCase)) hasD3D9 = true;
                else if (n.Equals("d3d11.dll", StringComparison.OrdinalIgnoreCase)) hasD3D11 = true;
                else if (n.Equals("d3d12.dll", StringComparison.OrdinalIgnoreCase)) hasD3D12 = true;
                else if (n.Equals("vulkan-1.dll", StringComparison.OrdinalIgnoreCase)) hasVulkan = true;
                else if (n.Equals("opengl32.dll", StringComparison.OrdinalIgnoreCase)) hasOpenGL = true;
                else if (IsVulkanIcd(n)) hasVulkanIcd = true;
            }
            // The Vulkan loader together with a driver ICD overrides any Direct3D module. Without
            // an ICD, Direct3D wins: a process holding d3d11.dll and vulkan-1.dll but no ICD is
            // labelled DX11.
            if (hasVulkan && hasVulkanIcd) return "Vulkan";
            // Priority runs DX12, DX11, DX9, bare Vulkan loader, then OpenGL, so a process holding
            // both d3d11 and d3d12 reports DX12.
            return hasD3D12 ? "DX12" : hasD3D11 ? "DX11" : hasD3D9 ? "DX9" : hasVulkan ? "Vulkan" : hasOpenGL ? "OpenGL" : null;
        }
        catch { return null; }
    }

    // ICD (drivers) Vulkan : avec le loader "vulkan-1.dll", ils confirment que le jeu
    // rend réellement en Vulkan.
    private static bool IsVulkanIcd(string name) =>
        name.StartsWith("nvoglv", StringComparison.OrdinalIgnoreCase)
        || name.StartsWith("amdvlk", StringComparison.OrdinalIgnoreCase)
        || name.StartsWith("igvk", StringComparison.OrdinalIgnoreCase)
        || name.Contains("vulkan_", StringComparison.OrdinalIgnoreCase)
        || name.Contains("lvp_icd", StringComparison.OrdinalIgnoreCase);

    // ---- VRAM (GPU Process Memory) ------------------------------------------

    private static double ReadVramMb(int pid)
    {
        try
        {
            // When the category is absent this returns 0, so Detect treats every process as below
            // the threshold and only the presenting signal can succeed.
            if (!System.Diagnostics.PerformanceCounterCategory.Exists("GPU Process Memory")) return 0;
            // The pid token is searched anywhere in the instance name, and its trailing underscore
            // keeps pid 12 from matching instances of pid 123.
            var prefix = "pid_" + pid + "_";
            double totalBytes = 0;
            foreach (var inst in new System.Diagnostics.PerformanceCounterCategory("GPU Process Memory").GetInstanceNames())
            {
                if (inst.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) < 0) continue;
                try
                {
                    using var c = new System.Diagnostics.PerformanceCounter("GPU Process Memory", "Local Usage", inst);
                    var v = c.RawValue;
                    // A process can have several instances, so usage is summed. A counter that
                    // throws or reads zero or less is skipped on its own without aborting the sum.
                    if (v > 0) totalBytes += v;
                }
                catch { }
            }
            // Converts bytes to megabytes: instances of 100 MiB and 80 MiB give 180, above the
            // threshold.
            return totalBytes / (1024.0 * 1024.0);
        }
        catch { return 0; }
    }
}
