using Service.Sdk.Interface;

namespace ServiceApp.Aspects;

// The aspects were woven by PostSharp, which is not available: here they are plain attributes that
// mark the methods and change nothing at run time.

/// <summary>
/// Marks a method whose errors go to Sentry inside a transaction of its own.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class HandleErrorsAttribute : Attribute
{
    /// <summary>
    /// The transaction the woven aspect opens around the marked method. Without the weaver none is
    /// opened, so this stays null and the methods skip their breadcrumbs.
    /// </summary>
    public static ISentryTransactionTools CurrentTransaction { get; set; }
}

/// <summary>
/// Marks a method whose calls are logged to the file named by FilePath.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class LogAspectAttribute : Attribute
{
    public string FilePath { get; set; }
}

public static class LogFileConfig
{
    public const string DefaultLogFileName = "ServiceApp.log";
}

/// <summary>
/// Marks a method that is logged to the system log only.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class OnlySysLogAttribute : Attribute
{
}

/// <summary>
/// Marks a method that is not logged.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class SkipLoggingAttribute : Attribute
{
}

public enum ExceptionMode
{
    /// <summary>
    /// The exception is turned into a failed response carrying the attribute's message.
    /// </summary>
    Response
}

/// <summary>
/// Marks a method whose exceptions are handled as Mode says, with Message for the user.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ExceptionsHandlingAttribute(string message, ExceptionMode mode) : Attribute
{
    public string Message { get; } = message;
    public ExceptionMode Mode { get; } = mode;
}
