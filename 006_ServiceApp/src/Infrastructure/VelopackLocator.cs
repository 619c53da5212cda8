using Velopack;
using Velopack.Locators;

namespace ServiceApp;

/// <summary>
/// The application's paths as Velopack installed it: everything is answered by Velopack's locator
/// for this operating system, created once with the application.
/// </summary>
public class VelopackLocator : Velopack.Locators.VelopackLocator
{
    private readonly IVelopackLocator _platform = CreateDefaultForPlatform();

    public override string AppId => _platform.AppId;
    public override string RootAppDir => _platform.RootAppDir;
    public override string PackagesDir => _platform.PackagesDir;
    public override string AppTempDir => _platform.AppTempDir;
    public override string UpdateExePath => _platform.UpdateExePath;
    public override string AppContentDir => _platform.AppContentDir;
    public override string Channel => _platform.Channel;
    public override bool IsPortable => _platform.IsPortable;
    public override IProcessImpl Process => _platform.Process;
    public override SemanticVersion CurrentlyInstalledVersion => _platform.CurrentlyInstalledVersion;
}
