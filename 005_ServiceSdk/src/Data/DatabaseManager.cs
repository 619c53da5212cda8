/*
 * Each GetRepository call builds a new DatabaseRepository bound to the named collection of the
 * injected database service.
 */
using Service.Sdk.Interface;

namespace Service.Sdk.Data;

[PublicAPI]
public class DatabaseManager(IDatabaseService database) : IDatabaseManager
{
    private readonly IDatabaseService _database = database;

    public IDatabaseRepository<T> GetRepository<T>(string collectionName) where T : IEntity
    {
        return new DatabaseRepository<T>(_database, collectionName);
    }
}
