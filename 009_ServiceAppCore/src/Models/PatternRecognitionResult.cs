namespace ServiceApp.Core.Models
{
    /// <summary>The outcome of pattern recognition for a call: the chosen article and/or the scanned image.</summary>
    public class PatternRecognitionResult
    {
        public Infoformatnos Article { get; set; }
        public string ImagePath { get; set; }
    }
}
