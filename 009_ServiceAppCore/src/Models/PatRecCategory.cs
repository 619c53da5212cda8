namespace ServiceApp.Core.Models
{
    /// <summary>A recognised part category, with its name in the user's language.</summary>
    public class PatRecCategory
    {
        public int PatRecCategoryId { get; set; }
        public string PatRecCategoryName { get; set; }
    }

    /// <summary>A material number of a part category.</summary>
    public class PatRecCategoryResponse
    {
        public string MatNo { get; set; }
    }
}
