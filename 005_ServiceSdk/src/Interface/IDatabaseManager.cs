/*
 * Factory for repositories, one per named collection of IEntity types.
 */
namespace Service.Sdk.Interface;

[PublicAPI]
public interface IDatabaseManager
{
    IDatabaseRepository<T> GetRepository<T>(string collectionName) where T : IEntity;
}
