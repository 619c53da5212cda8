/*
 * Bundles a SetLoad and a RequestSpecificVariable for one request; either one may be null.
 */
namespace ServiceApp.Core.Model
{
    public class SuperNovaServiceLibRequestData
    {
        public SetLoad TalvoniaSetLoadFunctions { get; set; }

        public RequestSpecificVariable TalvoniaRequestSpecificVariables { get; set; }
    }
}
