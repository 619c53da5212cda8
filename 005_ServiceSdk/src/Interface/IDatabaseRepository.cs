/*
 * CRUD contract over one collection; it extends IDisposable, so a repository can be held in a
 * using block.
 */
using LiteDB;

namespace Service.Sdk.Interface;

[PublicAPI]
public interface IDatabaseRepository<T> : IDisposable
{
    [PublicAPI]
    IEnumerable<T> GetAll();

    [PublicAPI]
    void Add(T data);

    [PublicAPI] 
    void Delete(T data);
    
    [PublicAPI]
    void Update(T data);

    [PublicAPI]
    T? GetById(ObjectId id);
}
