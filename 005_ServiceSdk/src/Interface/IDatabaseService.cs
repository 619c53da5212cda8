/*
 * Exposes the LiteDatabase itself and typed collections from it by name.
 */
using LiteDB;

namespace Service.Sdk.Interface;

[PublicAPI]
public interface IDatabaseService
{
    [PublicAPI]
    LiteDatabase GetDatabase();
    
    [PublicAPI]
    ILiteCollection<T> GetCollection<T>(string name);
}
