/*
 * Binds one Sentry transaction to a freshly pushed scope for its lifetime; breadcrumbs and
 * captures go to the ISentryService, and spans come from the transaction. Dispose finishes the
 * transaction, then pops the scope.
 */
using Service.Sdk.Interface;
using Sentry;

namespace Service.Sdk.Tools;

public class SentryTransactionTools : ISentryTransactionTools
{
    private readonly IDisposable _scope;
    private readonly ITransactionTracer _transaction;
    private readonly ISentryService _service;

    public string Name { get; }

    [PublicAPI]
    public SentryTransactionTools(ISentryService service, string name, string operation)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        Name = name ?? throw new ArgumentNullException(nameof(name));
        // The scope is pushed before the transaction starts, so setting scope.Transaction affects
        // only this new scope and not the outer one.
        _scope = SentrySdk.PushScope();
        _transaction = SentrySdk.StartTransaction(name, operation);
        SentrySdk.ConfigureScope(scope => scope.Transaction = _transaction);
    }

    [PublicAPI]
    public ISpan StartChild(string name, string operation) => _transaction.StartChild(name, operation);

    [PublicAPI]
    public void AddBreadcrumb(Dictionary<string, string> data, string message, BreadcrumbType category, string type, BreadcrumbLevel level = BreadcrumbLevel.Info)
    {
        // Position, not name, decides the mapping: this method's category argument fills the
        // service's BreadcrumbType slot, and its type string fills the service's category slot.
        _service.AddBreadCrumbs(data, message, category, type, level);
    }

    [PublicAPI]
    public void CaptureMessage(string message)
    {
        _service.CaptureMessage(message);
    }

    [PublicAPI]
    public void CaptureException(Exception ex)
    {
        _service.CaptureException(ex);
    }

    [PublicAPI]
    public void Finish() => _transaction.Finish();

    [PublicAPI]
    public void Dispose()
    {
        Finish();
        _scope.Dispose();
    }
}
