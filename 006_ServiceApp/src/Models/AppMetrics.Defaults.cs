using LiteDB;

namespace ServiceApp.Models
{
    public partial class AppMetrics
    {
        /// <summary>
        /// Empty metrics under the given id; the application fills them at start.
        /// </summary>
        public AppMetrics(ObjectId id)
        {
            Id = id;
        }
    }
}
