/*
 * Checks the repository that DatabaseManager hands out for a named collection, run over a LiteDB
 * database held in a MemoryStream so no file is touched. One entity is stored, read back by id,
 * replaced and deleted, and the collection is read after each step.
 */
using LiteDB;
using Service.Sdk.Data;
using Service.Sdk.Interface;
using Xunit;

namespace UpdateService.Tests
{
    public class DatabaseRepositoryTests
    {
        /// <summary>
        /// The host program's database service, over a LiteDB database in memory.
        /// </summary>
        class MemoryDatabase : IDatabaseService
        {
            /// <summary>
            /// Each MemoryDatabase gets its own new stream, so every test starts with an empty
            /// database.
            /// </summary>
            private readonly LiteDatabase database = new LiteDatabase(new MemoryStream());
            public LiteDatabase GetDatabase() => database;
            public ILiteCollection<T> GetCollection<T>(string name) => database.GetCollection<T>(name);
        }

        public class Note : IEntity
        {
            public ObjectId Id { get; set; }
            public string Text { get; set; }
        }

        [Fact]
        public void EntityIsStoredReadBackReplacedAndDeleted()
        {
            IDatabaseRepository<Note> notes = new DatabaseManager(new MemoryDatabase()).GetRepository<Note>("notes");
            var note = new Note { Id = ObjectId.NewObjectId(), Text = "first" };

            // Update on an id not stored yet has to insert it, since the next line reads it back
            // by that id.
            notes.Update(note);
            Assert.Equal("first", notes.GetById(note.Id).Text);

            note.Text = "second";
            notes.Update(note);
            // Assert.Single shows that the second Update replaced the record under the same Id
            // rather than adding one.
            Assert.Equal("second", Assert.Single(notes.GetAll()).Text);

            notes.Delete(note);
            Assert.Empty(notes.GetAll());
        }
    }
}
