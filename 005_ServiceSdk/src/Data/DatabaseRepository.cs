/*
 * Wraps one LiteDB collection of IEntity items with list, add, delete, upsert and id lookup, all
 * keyed by the entity's ObjectId.
 */
using LiteDB;
using Service.Sdk.Interface;

namespace Service.Sdk.Data;

public class DatabaseRepository<T> : IDatabaseRepository<T> where T : IEntity
{
    private readonly ILiteCollection<T> _collection;

    public DatabaseRepository(IDatabaseService database, string collectionName)
    {
        _collection = database.GetCollection<T>(collectionName);
    }
    
    public DatabaseRepository(string collectionName)
    {
        // Needs ModuleContext.Initialize to have run first; otherwise ModuleContext.Database
        // throws InvalidOperationException.
        _collection = ModuleContext.Database.GetCollection<T>(collectionName);
    }

    public IEnumerable<T> GetAll()
    {
        return _collection.FindAll();
    }

    public void Add(T data)
    {
        _collection.Insert(data);
    }

    public void Delete(T data)
    {
        _collection.Delete(data.Id);
    }

    public void Update(T data)
    {
        // Acts as an upsert: if no stored document has this Id yet, the entity is inserted;
        // otherwise the stored document is replaced.
        var res = _collection.FindById(data.Id);
        if (res == null)
        {
            _collection.Insert(data);
            return;
        }
        
        _collection.Update(data);
    }

    public T? GetById(ObjectId id)
    {
        return _collection.FindById(id);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
