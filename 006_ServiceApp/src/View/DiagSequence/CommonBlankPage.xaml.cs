/*
 * Page class in the diagnostic sequence that derives from DiagSequenceBase and adds no behaviour
 * here.
 */
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace ServiceApp.View.DiagSequence
{
	[Xamarin.Forms.Xaml.XamlFilePath("View\\CommonBlankPage.xaml")]
	public partial class CommonBlankPage : DiagSequenceBase
	{
		/// <summary>
		/// Body is empty, so construction relies on the parameterless DiagSequenceBase constructor.
		/// </summary>
		public CommonBlankPage ()
		{
		}
	}
}
