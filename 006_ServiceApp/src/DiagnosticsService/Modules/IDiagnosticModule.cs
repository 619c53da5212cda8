/*
 * Contract for a diagnostic step: Execute collects the data, and GetResult returns it afterwards.
 */
namespace DiagnosticsService.Modules
{
    public interface IDiagnosticModule
    {
        string Name { get; }
        void Execute();
        object GetResult();
    }
}
