/*
 * Carries one ModelDiagId; the constructor does nothing.
 */
namespace ServiceApp.Core.Model
{
    public class ReadErrorPageModel
    {
        public ReadErrorPageModel()
        {

        }

        public int ModelDiagId { get; set; }
    }
}
