using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.Models
{
    /// <summary>What a pattern recognition step hands to the next: the search's parameter and the scanned image.</summary>
    public abstract class PatRecStateInfos
    {
        protected PatRecStateInfos(PatRecParameter parameter, string imagePath)
        {
            Parameter = parameter;
            ImagePath = imagePath;
        }

        public PatRecParameter Parameter { get; }
        public string ImagePath { get; }
    }
}
