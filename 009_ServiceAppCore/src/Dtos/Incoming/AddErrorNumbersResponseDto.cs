/*
 * Response flag; with no JsonProperty, Newtonsoft matches the JSON key by property name.
 */
namespace ServiceApp.Core.Dtos.Incoming
{
    public class AddErrorNumbersResponseDto
    {
        public bool HasTechnicalGuides { get; set; }
    }
}
