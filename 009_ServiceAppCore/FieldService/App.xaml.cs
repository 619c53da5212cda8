using MvvmCross.Forms.Core;

namespace ServiceApp.Core
{
    /// <summary>
    /// The field-service app's Forms application: the platform loads it and runs CoreApp's start,
    /// which gives it its pages. It holds the colours and styles the pages share (App.xaml).
    /// </summary>
    public partial class App : MvxFormsApplication
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
