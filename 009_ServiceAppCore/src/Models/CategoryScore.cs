/*
 * Pairs a category name with its float score.
 */
namespace ServiceApp.Core.Models
{
    public class CategoryScore
    {
        public string Category { get; set; }

        public float Score { get; set; }
    }
}
