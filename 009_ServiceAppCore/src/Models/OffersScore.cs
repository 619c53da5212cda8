namespace ServiceApp.Core.Models
{
    /// <summary>How well an offered material number matched the image (0 to 1).</summary>
    public class OffersScore
    {
        public string MatNo { get; set; }
        public float Score { get; set; }
    }
}
