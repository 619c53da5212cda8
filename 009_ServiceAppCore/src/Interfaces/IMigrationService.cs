/*
 * Reports whether migration is needed and runs the migration asynchronously.
 */
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface IMigrationService
    {
        bool NeedsMigration { get; }
        Task Migrate();
    }
}
