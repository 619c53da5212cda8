/*
 * Facade over Sentry for breadcrumbs and for exception, message and event capture;
 * CaptureException returns the captured event's SentryId. BeginTransaction returns an
 * ISentryTransactionTools handle for spans and breadcrumbs.
 */
using Sentry;
using Service.Sdk.Tools;

namespace Service.Sdk.Interface;

[PublicAPI]
public interface ISentryService
{
    [PublicAPI]
    void AddBreadCrumbs(Dictionary<string, string> dict, string message, BreadcrumbType type,
        string category, BreadcrumbLevel level);
    
    [PublicAPI]
    ISentryTransactionTools BeginTransaction(string name, string operation);
    
    [PublicAPI]
    SentryId CaptureException(Exception ex);

    [PublicAPI]
    void CaptureMessage(string message);
    
    [PublicAPI]
    void CaptureEvent(SentryEvent sentryEvent);
}
