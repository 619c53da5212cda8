using System.Diagnostics;
using Service.Sdk.Interface;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// Downloads an installer from the tools server into a temporary folder and starts it.
/// </summary>
internal static class InstallerRunner
{
    /// <summary>
    /// Placeholder address of the tools server, as for the service installer.
    /// </summary>
    internal const string ToolsBaseUrl = "https://cdn.vendor.example/updates/tools/";

    internal static async Task<string> DownloadAsync(IHttpClientFactory httpClientFactory, string relativeUrl, string folderName)
    {
        using var httpClient = httpClientFactory.CreateClient(nameof(InstallerRunner));
        var bytes = await httpClient.GetByteArrayAsync(ToolsBaseUrl + relativeUrl);
        var folder = Path.Combine(Path.GetTempPath(), folderName);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, Path.GetFileName(relativeUrl));
        await File.WriteAllBytesAsync(path, bytes);
        return path;
    }

    /// <summary>
    /// Downloads the installer and starts it for the user, who completes it, with no timeout. True when
    /// it ends with exit code 0; a failure is logged under errorMessage and gives false.
    /// </summary>
    internal static async Task<bool> InstallAsync(IHttpClientFactory httpClientFactory, ILoggerService loggerService,
        string relativeUrl, string folderName, string errorMessage)
    {
        try
        {
            var installer = await DownloadAsync(httpClientFactory, relativeUrl, folderName);
            return await RunAsync(installer, string.Empty, Timeout.InfiniteTimeSpan) == 0;
        }
        catch (Exception ex)
        {
            loggerService.Error(errorMessage, ex);
            return false;
        }
    }

    /// <summary>
    /// Starts the installer with administrator rights and waits for it. Returns its exit code, or
    /// null when it could not start or was stopped after the timeout.
    /// </summary>
    internal static async Task<int?> RunAsync(string fileName, string arguments, TimeSpan timeout)
    {
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            UseShellExecute = true,
            Verb = "runas"
        });
        if (process == null)
            return null;

        using var timeoutCancellation = new CancellationTokenSource(timeout);
        try
        {
            await process.WaitForExitAsync(timeoutCancellation.Token);
            return process.ExitCode;
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            return null;
        }
    }
}
