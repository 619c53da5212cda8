/*
 * Handle on one named Sentry transaction: start child spans, add breadcrumbs, capture messages or
 * exceptions, and Finish it. In SentryTransactionTools, Dispose finishes the transaction and then
 * pops its scope.
 */
using Sentry;
using Service.Sdk.Tools;

namespace Service.Sdk.Interface;

public interface ISentryTransactionTools: IDisposable
{
    string Name { get; }
    
    [PublicAPI]
    ISpan StartChild(string name, string operation);

    [PublicAPI]
    void AddBreadcrumb(Dictionary<string, string> data, string message, BreadcrumbType category,
        string type, BreadcrumbLevel level = BreadcrumbLevel.Info);

    [PublicAPI]
    void CaptureMessage(string message);
    
    [PublicAPI]
    void CaptureException(Exception ex);
    
    [PublicAPI]
    void Finish();
}
