/*
 * Code-behind that only builds the mission feedback page from its XAML.
 */
using ServiceApp.Core.ViewModels.Mission;

namespace ServiceApp.Core.Pages.Mission
{
    public partial class MissionFeedbackPage
    {
        public MissionFeedbackPage()
        {
            InitializeComponent();
        }
    }
}
