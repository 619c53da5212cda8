/*
 * Wraps the static SentrySdk behind ISentryService. The constructor initializes the SDK with fixed
 * options. The other methods forward breadcrumbs, exceptions, messages and events to it, and the
 * capture methods log the returned event id through the logger service.
 */
using Sentry;
using Sentry.Protocol;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using Service.Sdk.Tools;

namespace ServiceApp.Services;

public class SentryService : ISentryService
{
    readonly ILoggerService _loggerService;

    public SentryService(ILoggerService loggerService)
    {
        _loggerService = loggerService;
        SentrySdk.Init(options =>
        {
            // The deployment's DSN goes here; empty keeps Sentry off. A value that is not a DSN makes
            // Init throw, and then nothing that needs this service can be built.
            options.Dsn = string.Empty;
            options.Debug = true;
            options.TracesSampleRate = 0.0;
            options.MaxBreadcrumbs = 50;
            options.MaxQueueItems = 10;
            options.ProfilesSampleRate = 0.0;
            // Returning null from this callback drops each transaction before it is sent. Together
            // with the zero trace and profile rates, this means only errors, messages and events
            // reach Sentry.
            options.SetBeforeSendTransaction(t => { return null; });
            // On a machine named WS01, this gives the environment "WS01 - RELEASE".
            options.Environment = Environment.MachineName + " - RELEASE";
            // If the assembly carries no version, the null-conditional leaves Release as null.
            var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            options.Release = appVersion;
        });
    }

    public void AddBreadCrumbs(Dictionary<string, string> dict, string message, BreadcrumbType type, string category, BreadcrumbLevel level)
    {
        // The enum member's name becomes the breadcrumb's type string, and dict is attached as its
        // data.
        SentrySdk.AddBreadcrumb(message, category, type.ToString(), dict, level);
    }

    public SentryId CaptureException(Exception ex)
    {
        var id = SentrySdk.CaptureException(ex);
        _loggerService.Info($"CaptureException event - {id}");
        return id;
    }

    public void CaptureMessage(string message)
    {
        var id = SentrySdk.CaptureMessage(message);
        _loggerService.Info($"CaptureMessage event - {id}");
    }

    public ISentryTransactionTools BeginTransaction(string name, string operation)
    {
        // The helper receives this service, so it can report through the same instance.
        return new SentryTransactionTools(this, name, operation);
    }

    public void CaptureEvent(SentryEvent sentryEvent)
    {
        var id = SentrySdk.CaptureEvent(sentryEvent);
        _loggerService.Info($"Sentry event - {id}");
    }

    public void Dispose()
    {
        // Only suppresses finalization; the SDK initialized in the constructor is left as it is.
        GC.SuppressFinalize(this);
    }
}
