using System.Reflection;

namespace ServiceApp.Infrastructure;

public static class BuildInfo
{
    /// <summary>
    /// The update channel the build was made for: the BuildChannel property at build time
    /// (dotnet build -p:BuildChannel=beta). Empty means the feed's default channel.
    /// </summary>
    public static string Channel { get; } = typeof(BuildInfo).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>()
        .FirstOrDefault(a => a.Key == "BuildChannel")?.Value ?? string.Empty;
}
