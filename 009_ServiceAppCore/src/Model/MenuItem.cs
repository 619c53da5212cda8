/*
 * Menu entry with a numeric id, a title and an image string; the constructor does nothing.
 */
namespace ServiceApp.Core.Model
{
    public class MenuItem
    {
        public MenuItem()
        {
        }

        public int Id { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }
    }
}
