using System.Collections.ObjectModel;
using AlmeVan.Data.Models;
using AlmeVan.Data.Views;

namespace AlmeVan.Data.Interfaces;

/// <summary>The game overlay as OverlayService drives it: the WPF window (OverlayWpfView) or the Direct2D one (OverlayView).</summary>
public interface IOverlayWindow : IDisposable
{
    bool IsVisible { get; }
    OverlayCorner Corner { get; set; }
    ObservableCollection<OverlayBar> Bars { get; }
    ObservableCollection<CoreBar> CoreBars { get; }
    ObservableCollection<OverlayBar> CoreDetails { get; }
    ObservableCollection<OverlayProc> Procs { get; }
    void Show();
    void Hide();
    void ApplyPosition();
    void SetGameAnchor(int left, int top, int right, int bottom);
    void ClearGameAnchor();
    void SetFontSize(double size);
    void SetContentOpacity(double percent);
    void SetCpuText(string text);
    void SetGpuText(string text);
    void SetFpsText(string text);
    void SetInfoText(string text);
    void SetAnalysisText(string text);
    void SetGameVramText(string text);
    void SetGameMemIoText(string text);
    void SetGameThreadsText(string text);
    void SetProcHeader(string text);
    void SetFpsGraph(IReadOnlyList<double>? values);
    void FeedFrametimes(IReadOnlyList<(double TsMs, double Ms)>? shown, IReadOnlyList<(double TsMs, double Ms)>? real,
        bool realActive, int shownFactor, double delayMs);
    void StopFrametimeStream();
    void SetFrametimeRefresh(int hz);
    void SetGpuPriority(int priority);
}
