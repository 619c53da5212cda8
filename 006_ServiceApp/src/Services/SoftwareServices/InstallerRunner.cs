using System.Diagnostics;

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
        using var httpClient = httpClientFactory?.CreateClient(nameof(InstallerRunner)) ?? new HttpClient();
        var bytes = await httpClient.GetByteArrayAsync(ToolsBaseUrl + relativeUrl);
        var folder = Path.Combine(Path.GetTempPath(), folderName);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, Path.GetFileName(relativeUrl));
        await File.WriteAllBytesAsync(path, bytes);
        return path;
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
