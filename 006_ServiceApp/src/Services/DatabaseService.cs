using Service.Sdk.Interface;
using LiteDB;

namespace ServiceApp.Services;

/// <summary>
/// Сервис управления локальной базой данных LiteDB.
/// </summary>
public class DatabaseService : IDatabaseService, IDisposable
{
    /// <summary>
    /// One database instance stays open for the lifetime of the service. Every collection handed
    /// out shares it.
    /// </summary>
    private readonly LiteDatabase _db;

    public DatabaseService(string path)
    {
        _db = new LiteDatabase(path);
    }

    /// <summary>
    /// Возвращает инстанс базы данных.
    /// </summary>
    public LiteDatabase GetDatabase() => _db;

    /// <summary>
    /// Возвращает коллекцию по имени.
    /// </summary>
    /// <typeparam name="T">Тип данных в коллекции.</typeparam>
    public ILiteCollection<T> GetCollection<T>(string name) => _db.GetCollection<T>(name);

    /// <summary>
    /// Disposing closes the shared database, and collections obtained earlier must not be used
    /// afterwards.
    /// </summary>
    public void Dispose() => _db.Dispose();
}
