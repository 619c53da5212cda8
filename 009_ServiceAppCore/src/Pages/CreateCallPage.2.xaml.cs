using System.Collections.Generic;
using System.Resources;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels;
using ServiceApp.Core.ViewModels.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ServiceApp.Core.Pages
{
    [MvxModalPresentation]
	[XamlFilePath("Pages/CreateCallPage.xaml")]
	public partial class CreateCallPage : MvxContentPage<CreateCallViewModel>
	{
		[System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::MvvmCross.Forms.Views.MvxContentPage<global::ServiceApp.Core.ViewModels.CreateCallViewModel> CreateCall;

		void __InitComponentRuntime ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(global::ServiceApp.Core.Pages.CreateCallPage));
			CreateCall = NameScopeExtensions.FindByName<global::MvvmCross.Forms.Views.MvxContentPage<global::ServiceApp.Core.ViewModels.CreateCallViewModel>> (this, "CreateCall");
		}
	}
	public partial class CreateCallPage
	{
		static (IList<ErrorType> ErrorTypes, bool Found) GetErrorTypes (CreateCallViewModel viewModel)
		{
			var result     = default((IList<ErrorType> ErrorTypes, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.ErrorTypes, true);
			
			}
			return result;
		
		}
		static void SetErrorTypes (CreateCallViewModel viewModel, IList<ErrorType> value)
		{
			var target     = viewModel;
			if (target != null)
			{
				target.ErrorTypes = value;
			
			}
		
		}
		static object ErrorTypesSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (ErrorType ErrorType, bool Found) GetErrorType (CreateCallViewModel viewModel)
		{
			var result = default((ErrorType ErrorType, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.ErrorType, true);
			
			}
			return result;
		
		}
		static void SetErrorType (CreateCallViewModel viewModel, ErrorType value)
		{
			var target = viewModel;
			
			if (target != null)
			{
				target.ErrorType = value;
			
			}
		
		}
		static object ErrorTypeSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware1 (CreateCallViewModel viewModel)
		{
			var result = default((bool IsErrorTypeSoftware, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource1 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IList<string> AvailableProductNames, bool Found) GetAvailableProductNames (CreateCallViewModel viewModel)
		{
			var result     = default((IList<string> AvailableProductNames, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.AvailableProductNames, true);
			}
			return result;
		
		}
		static void SetAvailableProductNames (CreateCallViewModel viewModel, IList<string> value)
		{
			var target     = viewModel;
			
			if (target != null)
			{
				target.AvailableProductNames = value;
			}
		
		}
		static object AvailableProductNamesSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (string AffectedProductName, bool Found) GetAffectedProductName (CreateCallViewModel viewModel)
		{
			var result    = default((string AffectedProductName, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.AffectedProductName, true);
			}
			return result;
		
		}
		static void SetAffectedProductName (CreateCallViewModel viewModel, string value)
		{
			var target = viewModel;
			
			if (target != null)
			{
				target.AffectedProductName = value;
			}
		
		}
		static object AffectedProductNameSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware2 (CreateCallViewModel viewModel)
		{
			var result = default((bool IsErrorTypeSoftware, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource2 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware3 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource3 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IList<Product> AvailableProductsByName, bool Found) GetAvailableProductsByName (CreateCallViewModel viewModel)
		{
			var result      = default((IList<Product> AvailableProductsByName, bool Found));
			var target      = viewModel;
			
			if (target != null)
			{
				result = (target.AvailableProductsByName, true);
			}
			return result;
		
		}
		static void SetAvailableProductsByName (CreateCallViewModel viewModel, IList<Product> value)
		{
			var target      = viewModel;
			
			if (target != null)
			{
				target.AvailableProductsByName = value;
			}
		
		}
		static object AvailableProductsByNameSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (Product AffectedProductByName, bool Found) GetAffectedProductByName (CreateCallViewModel viewModel)
		{
			var result     = default((Product AffectedProductByName, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.AffectedProductByName, true);
			}
			return result;
		
		}
		static void SetAffectedProductByName (CreateCallViewModel viewModel, Product value)
		{
			var target     = viewModel;
			
			if (target != null)
			{
				target.AffectedProductByName = value;
			}
		
		}
		static object AffectedProductByNameSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsAffectedProductsAvailable, bool Found) GetIsAffectedProductsAvailable (CreateCallViewModel viewModel)
		{
			var result = default((bool IsAffectedProductsAvailable, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.IsAffectedProductsAvailable, true);
			
			}
			return result;
		
		}
		static object IsAffectedProductsAvailableSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware4 (CreateCallViewModel viewModel)
		{
			var result       = default((bool IsErrorTypeSoftware, bool Found));
			var target       = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource4 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsPatternRecognitionEnabled, bool Found) GetIsPatternRecognitionEnabled1 (CreateCallViewModel viewModel)
		{
			var result        = default((bool IsPatternRecognitionEnabled, bool Found));
			var target        = viewModel;
			
			if (target != null)
			{
				result = (target.IsPatternRecognitionEnabled, true);
			}
			return result;
		
		}
		static object IsPatternRecognitionEnabledSource1 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IMvxCommand StartPatternRecognitionCommand, bool Found) GetStartPatternRecognitionCommand (CreateCallViewModel viewModel)
		{
			var result       = default((IMvxCommand StartPatternRecognitionCommand, bool Found));
			var target       = viewModel;
			
			if (target != null)
			{
				result = (target.StartPatternRecognitionCommand, true);
			
			}
			return result;
		
		}
		static object StartPatternRecognitionCommandSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsPatternRecognitionEnabled, bool Found) GetIsPatternRecognitionEnabled2 (CreateCallViewModel viewModel)
		{
			var result        = default((bool IsPatternRecognitionEnabled, bool Found));
			var target        = viewModel;
			
			if (target != null)
			{
				result = (target.IsPatternRecognitionEnabled, true);
			}
			return result;
		
		}
		static object IsPatternRecognitionEnabledSource2 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (ApplicationOptionsViewModel ApplicationOptionsViewModel, bool Found) GetApplicationOptionsViewModel (CreateCallViewModel viewModel)
		{
			var result          = default((ApplicationOptionsViewModel ApplicationOptionsViewModel, bool Found));
			var target          = viewModel;
			
			if (target != null)
			{
				result = (target.ApplicationOptionsViewModel, true);
			}
			return result;
		
		}
		static object ApplicationOptionsViewModelSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware5 (CreateCallViewModel viewModel)
		{
			var result       = default((bool IsErrorTypeSoftware, bool Found));
			var target       = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource5 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IList<SoftwareProblemClassification> SoftwareProblemClassifications, bool Found) GetSoftwareProblemClassifications (CreateCallViewModel viewModel)
		{
			var result = default((IList<SoftwareProblemClassification> SoftwareProblemClassifications, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.SoftwareProblemClassifications, true);
			
			}
			return result;
		
		}
		static void SetSoftwareProblemClassifications (CreateCallViewModel viewModel, IList<SoftwareProblemClassification> value)
		{
			var target = viewModel;
			
			if (target != null)
			{
				target.SoftwareProblemClassifications = value;
			
			}
		
		}
		static object SoftwareProblemClassificationsSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (SoftwareProblemClassification? SoftwareProblemClassification, bool Found) GetSoftwareProblemClassification (CreateCallViewModel viewModel)
		{
			var result    = default((SoftwareProblemClassification? SoftwareProblemClassification, bool Found));
			var target    = viewModel;
			
			if (target != null)
			{
				result = (target.SoftwareProblemClassification, true);
			
			}
			return result;
		
		}
		static void SetSoftwareProblemClassification (CreateCallViewModel viewModel, SoftwareProblemClassification? value)
		{
			var target    = viewModel;
			
			if (target != null)
			{
				target.SoftwareProblemClassification = value;
			
			}
		
		}
		static object SoftwareProblemClassificationSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware6 (CreateCallViewModel viewModel)
		{
			var result      = default((bool IsErrorTypeSoftware, bool Found));
			var target      = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource6 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware7 (CreateCallViewModel viewModel)
		{
			var result      = default((bool IsErrorTypeSoftware, bool Found));
			var target      = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource7 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsInstallationProblem, bool Found) GetIsInstallationProblem (CreateCallViewModel viewModel)
		{
			var result = default((bool IsInstallationProblem, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.IsInstallationProblem, true);
			
			}
			return result;
		
		}
		static void SetIsInstallationProblem (CreateCallViewModel viewModel, bool value)
		{
			var target = viewModel;
			if (target != null)
			{
				target.IsInstallationProblem = value;
			
			}
		
		}
		static object IsInstallationProblemSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IMvxCommand ToggleInstallationProblemCommand, bool Found) GetToggleInstallationProblemCommand (CreateCallViewModel viewModel)
		{
			var result         = default((IMvxCommand ToggleInstallationProblemCommand, bool Found));
			var target         = viewModel;
			
			if (target != null)
			{
				result = (target.ToggleInstallationProblemCommand, true);
			
			}
			return result;
		
		}
		static object ToggleInstallationProblemCommandSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware8 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource8 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsLicenseIssue, bool Found) GetIsLicenseIssue (CreateCallViewModel viewModel)
		{
			var result       = default((bool IsLicenseIssue, bool Found));
			var target       = viewModel;
			
			if (target != null)
			{
				result = (target.IsLicenseIssue, true);
			
			}
			return result;
		
		}
		static void SetIsLicenseIssue (CreateCallViewModel viewModel, bool value)
		{
			var target       = viewModel;
			
			if (target != null)
			{
				target.IsLicenseIssue = value;
			
			}
		
		}
		static object IsLicenseIssueSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IMvxCommand ToggleLicenseIssueCommand, bool Found) GetToggleLicenseIssueCommand (CreateCallViewModel viewModel)
		{
			var result   = default((IMvxCommand ToggleLicenseIssueCommand, bool Found));
			var target   = viewModel;
			
			if (target != null)
			{
				result = (target.ToggleLicenseIssueCommand, true);
			
			}
			return result;
		
		}
		static object ToggleLicenseIssueCommandSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware9 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource9 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IList<string> AvailableSoftwareTypes, bool Found) GetAvailableSoftwareTypes (CreateCallViewModel viewModel)
		{
			var result = default((IList<string> AvailableSoftwareTypes, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.AvailableSoftwareTypes, true);
			
			}
			return result;
		
		}
		static void SetAvailableSoftwareTypes (CreateCallViewModel viewModel, IList<string> value)
		{
			var target = viewModel;
			if (target != null)
			{
				target.AvailableSoftwareTypes = value;
			
			}
		
		}
		static object AvailableSoftwareTypesSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (string AffectedSoftwareType, bool Found) GetAffectedSoftwareType (CreateCallViewModel viewModel)
		{
			var result   = default((string AffectedSoftwareType, bool Found));
			var target   = viewModel;
			
			if (target != null)
			{
				result = (target.AffectedSoftwareType, true);
			
			}
			return result;
		
		}
		static void SetAffectedSoftwareType (CreateCallViewModel viewModel, string value)
		{
			var target   = viewModel;
			
			if (target != null)
			{
				target.AffectedSoftwareType = value;
			
			}
		
		}
		static object AffectedSoftwareTypeSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware10 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource10 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware11 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource11 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (IList<Software> AvailableSoftwareByType, bool Found) GetAvailableSoftwareByType (CreateCallViewModel viewModel)
		{
			var result = default((IList<Software> AvailableSoftwareByType, bool Found));
			var target = viewModel;
			
			if (target != null)
			{
				result = (target.AvailableSoftwareByType, true);
			
			}
			return result;
		
		}
		static void SetAvailableSoftwareByType (CreateCallViewModel viewModel, IList<Software> value)
		{
			var target = viewModel;
			if (target != null)
			{
				target.AvailableSoftwareByType = value;
			
			}
		
		}
		static object AvailableSoftwareByTypeSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (Software AffectedSoftwareByType, bool Found) GetAffectedSoftwareByType (CreateCallViewModel viewModel)
		{
			var result   = default((Software AffectedSoftwareByType, bool Found));
			var target   = viewModel;
			
			if (target != null)
			{
				result = (target.AffectedSoftwareByType, true);
			
			}
			return result;
		
		}
		static void SetAffectedSoftwareByType (CreateCallViewModel viewModel, Software value)
		{
			var target   = viewModel;
			
			if (target != null)
			{
				target.AffectedSoftwareByType = value;
			
			}
		
		}
		static object AffectedSoftwareByTypeSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsErrorTypeSoftware, bool Found) GetIsErrorTypeSoftware12 (CreateCallViewModel viewModel)
		{
			var result     = default((bool IsErrorTypeSoftware, bool Found));
			var target     = viewModel;
			
			if (target != null)
			{
				result = (target.IsErrorTypeSoftware, true);
			
			}
			return result;
		
		}
		static object IsErrorTypeSoftwareSource12 (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool HasSoftwareModules, bool Found) GetHasSoftwareModules (CreateCallViewModel viewModel)
		{
			var result   = default((bool HasSoftwareModules, bool Found));
			var target   = viewModel;
			
			if (target != null)
			{
				result = (target.HasSoftwareModules, true);
			
			}
			return result;
		
		}
		static object HasSoftwareModulesSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (string SoftwareModulePickerTitle, bool Found) GetSoftwareModulePickerTitle (CreateCallViewModel viewModel)
		{
			var result   = default((string SoftwareModulePickerTitle, bool Found));
			var target   = viewModel;
			
			if (target != null)
			{
				result = (target.SoftwareModulePickerTitle, true);
			
			}
			return result;
		
		}
		static object SoftwareModulePickerTitleSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (bool IsVisible, bool Found) GetErrorNumberIsVisible (CreateCallViewModel viewModel)
		{
			var result = default((bool IsVisible, bool Found));
			var target = viewModel;
			
			if (target != null && target.ErrorNumberViewModel != null)
			{
				result = (target.ErrorNumberViewModel.IsVisible, true);
			
			}
			return result;
		
		}
		static object ErrorNumberIsVisibleSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static object ErrorNumberIsVisibleErrorNumberSource (CreateCallViewModel viewModel)
		{
			return viewModel.ErrorNumberViewModel;
		}
		static (ErrorNumberViewModel ErrorNumberViewModel, bool Found) GetErrorNumberViewModel (CreateCallViewModel viewModel)
		{
			var result       = default((ErrorNumberViewModel ErrorNumberViewModel, bool Found));
			var target       = viewModel;
			
			if (target != null)
			{
				result = (target.ErrorNumberViewModel, true);
			
			}
			return result;
		
		}
		static object ErrorNumberViewModelSource (CreateCallViewModel viewModel)
		{
			return viewModel;
		}
		static (string Description, bool Found) GetServiceCallDescription (CreateCallViewModel viewModel)
		{
			var result = default((string Description, bool Found));
			var target = viewModel;
			
			if (target != null && target.ServiceCall != null)
			{
				result = (target.ServiceCall.Description, true);
			
			}
			return result;
		
		}
	}
}
