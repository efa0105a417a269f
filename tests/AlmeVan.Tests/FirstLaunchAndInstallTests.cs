/*
 * Tests that the first-launch warning's close command closes its window once and clears
 * FirstLaunch only when ticked. It also tests that the updater will not install a release whose
 * minimum supported version is above the current one. One fake serves as both window and
 * application service, recording closed view models and shutdown calls.
 */
using AlmeVan.Data;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Tests;

[Collection("Options")]
public class FirstLaunchAndInstallTests
{
    private sealed class Windows : IWindowService, IApplicationService
    {
        public readonly List<object> Closed = [];
        public int ShutDowns;
        public void ShowLogWindow() { }
        public void ShowFirstLaunchWindow() { }
        public void ShowUpdateWindow(AppUpdater.UpdateInfo update) { }
        public void ShowInfoWindow(string message, string changeUrl = "") { }
        public void ShowAppxWindow() { }
        public void ShowProcessWindow() { }
        public void ShowMainWindow() { }
        public void ShowOEMWindow() { }
        public void ShowWuHideWindow() { }
        public void CloseWindow(object windowViewModel) => Closed.Add(windowViewModel);
        public void LogScroll(object windowViewModel) { }
        public Task ShutDownAsync() { ShutDowns++; return Task.CompletedTask; }
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void UnderstoodClosesTheWarningAndKeepsItOnlyWhenNotTicked(bool dontShowAgain, bool firstLaunchAfter)
    {
        // FirstLaunch starts true so that only the tick decides the outcome.
        Data.App.AppData.Options.FirstLaunch = true;
        var windows = new Windows();
        var vm = new FirstLaunchViewModel(windows, windows) { Check = dontShowAgain };

        vm.CloseWindowCommand.Execute(null);
        // The second call adds nothing: the window is closed once and shutdown is not called.
        vm.CloseWindowCommand.Execute(null);

        Assert.Equal(firstLaunchAfter, Data.App.AppData.Options.FirstLaunch);
        Assert.Equal([vm], windows.Closed);
        Assert.Equal(0, windows.ShutDowns);
    }

    [Fact]
    public async Task ReleaseThatNeedsTheMainProgramIsNotInstalledInApp()
    {
        // Version 1.5 is below the minimum of 2.0, so installing in the app reports
        // DownloadFailed.
        var online = new UpdateCheck.UpdateInfos { LatestVersion = "999.0", MinimumSupportedVersion = "2.0" };
        var update = new AppUpdater.UpdateInfo(UpdateCheck.Evaluate(online, typeof(AppUpdater).Assembly.Location, "1.5"));

        var result = await AppUpdater.DownloadAndInstallAsync(update, new Progress<double>(), CancellationToken.None);

        Assert.Equal(AppUpdater.InstallResult.DownloadFailed, result);
    }
}
