namespace ServiceApp.Core.Models
{
    /// <summary>Whether a material number is used in the machine.</summary>
    public class MatMatchDto
    {
        public string MaterialNumber { get; set; }
        public bool IsUsed { get; set; }
    }
}
