namespace ServiceApp.Infrastructure;

/// <summary>
/// The installer's requests in the start arguments: --installutm, --installservice and
/// --installserviceonly (install or check the service and exit), in any letter case. Other arguments
/// (--wrf, --minimized, Velopack's hooks) are read elsewhere and ignored here.
/// </summary>
public class StartupCommandLineArgs
{
    public bool InstallUtm { get; set; }

    public bool InstallService { get; set; }

    public bool IsInstallServiceOnly { get; private set; }

    public static StartupCommandLineArgs Parse(string[] args)
    {
        var result = new StartupCommandLineArgs();
        foreach (var arg in args ?? [])
        {
            switch (arg?.Trim().ToLowerInvariant())
            {
                case "--installutm":
                    result.InstallUtm = true;
                    break;
                case "--installservice":
                    result.InstallService = true;
                    break;
                case "--installserviceonly":
                    // The service-only mode is a service install too.
                    result.InstallService = true;
                    result.IsInstallServiceOnly = true;
                    break;
            }
        }

        return result;
    }
}
