/*
 * Stored entities expose a settable ObjectId marked BsonId as the document key; repositories look
 * up, update and delete by it.
 */
using LiteDB;

namespace Service.Sdk.Interface;

[PublicAPI]
public interface IEntity
{
    [BsonId]
    ObjectId Id { get; set; }
}
