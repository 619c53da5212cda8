using System;
using Xamarin.Forms;
using ZXing;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.ViewModel;
using ServiceApp.Core.Resources.Strings;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
namespace ServiceApp.View
{
	/// <summary>
	/// Page that obtains camera permission, then hosts a scanner whose results are validated as
	/// model numbers and passed to the view model for filtering.
	/// </summary>
	public class ScanView : ContentPage
	{
		#region Fields

		ZXingScannerView zxing;
		ZXingDefaultOverlay overlay;

		#endregion

		#region Properties

		public AutoScanPageViewModel AutomaticDiagViewModel;

		/// <summary>
		/// Called when [scan on result].
		/// </summary>
		public event EventHandler _ScanOnResult;

		/// <summary>
		/// Track if the scanner has already been initialized
		/// </summary>
		private bool _isScannerInitialized = false;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ScanView" /> class.
		/// </summary>
		public ScanView()
		{
			AutomaticDiagViewModel = new AutoScanPageViewModel();
			this.BindingContext = AutomaticDiagViewModel;

			// Could not get this to load faster as is, so we will wait until the 
			// view is actually being displayed to load the camera.
		}

		/// <summary>
		/// Adds onAppearing method
		/// </summary>
		protected override void OnAppearing()
		{
			// Only re-creates the scanner after it was built once and then torn down by
			// OnDisappearing; the first build goes through CheckCameraPermission.
			if (zxing != null && _isScannerInitialized == false)
			{
				InitializeScanner();
			}
		}

		/// <summary>
		/// Check if user provided camera permission
		/// </summary>
		public async void CheckCameraPermission()
		{
			if (!_isScannerInitialized)
			{
				// Set before the awaits so a second call during the permission prompt does not
				// request twice.
				_isScannerInitialized = true;
				PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
				if (status != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
					status = results[Permission.Camera];
				}

				if (status == PermissionStatus.Granted)
				{
					InitializeScanner();
				}

				else
				{
					ErrorMessage();
				}
			}
		}

		/// <summary>
		/// Initialize scanner
		/// </summary>
		private void InitializeScanner()
		{
			try
			{
				// Initialize the scanner.
				// This was assigned in XAML previously,
				// but we want to speed up load times so
				// we will wait until the view is loaded
				// and then assign it.
				zxing = new ZXingScannerView
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill
				};

				zxing.IsAnalyzing = true;
				zxing.IsScanning = true;
				// Each call subscribes the handler again; OnDisappearing removes one subscription,
				// keeping a single active handler per appearance.
				_ScanOnResult += AutoScanPage__ScanOnResult;

				// Results arrive off the UI thread; marshalling to the main thread lets handlers
				// touch views and show popups.
				zxing.OnScanResult += (result) =>
				Device.BeginInvokeOnMainThread(() =>
				{
					//scan result 
					_ScanOnResult?.Invoke(result, null);
				});

				overlay = new ZXingDefaultOverlay
				{
					TopText = LocalizationResource.PleasePlaceTheCodeInsideTheFrame
				};

				var grid = new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children =
					{
						zxing,
						overlay
					}
				};
				Content = grid;

				// Also set here because OnAppearing reaches this method without passing through
				// CheckCameraPermission.
				_isScannerInitialized = true;
			}

			catch (Exception ex)
			{
				AppFactory.Resolve<ILoggerService>().LogError("Error in scanner initialization", ex);
			}
		}

		/// <summary>
		/// Show Error Message
		/// </summary>
		private void ErrorMessage()
		{
			var label = new Label
			{
				Text = LocalizationResource.CameraPermissionDeniedErrorMsg,
				Margin = new Thickness(20, 0, 20, 0),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};

			//grid
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					label
				}
			};

			Content = grid;
		}

		/// <summary>
		/// Occurs on ScanOn Result
		/// </summary>
		/// <param name="sender">sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private async void AutoScanPage__ScanOnResult(object sender, EventArgs e)
		{
			//Add remove ScanResult Event. so that there are no duplicate calls
			_ScanOnResult -= AutoScanPage__ScanOnResult;

			// The scanner passes the ZXing Result as the sender, so ToString yields the decoded
			// text; spaces are stripped before the length check.
			var access_code = sender.ToString();
			access_code = access_code.Replace(" ", string.Empty);

			/// We can override the region to Europe or USA to dynamically check the product
			/// code length needed. Once scanned the region can be set back to auto.
			int modelNoLength = RegionHandler.GetRegionModelNoLength(access_code, AppState.Region);

			// A length of zero means the code fits no model number for the region; the handler
			// stays detached until OkCall reattaches it, so no further results are processed while
			// the popup shows.
			if (modelNoLength == 0)
			{
				await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.InvalidModelNumber
					, LocalizationResource.ScannedValue + " " + access_code + " " + LocalizationResource.DosntSeemsToBeAVlidModelNo
					, OkCall);
			}

			else
			{
				zxing.IsAnalyzing = true;
				zxing.IsScanning = true;

				// On a valid code the handler is not reattached here, so later scans are not
				// processed by this handler until the page reappears or OkCall runs.
				string model = RegionHandler.GetModelFromBarcodeResult(access_code, modelNoLength);

				//call the view model method
				await AutomaticDiagViewModel.GetFilteredList(model);
			}
		}

		/// <summary>
		/// Ok Button
		/// </summary>
		private void OkCall()
		{
			AppFactory.Resolve<IPopupService>().ClosePopup();
			_ScanOnResult += AutoScanPage__ScanOnResult;
			zxing.IsAnalyzing = true;
			zxing.IsScanning = true;
		}

		/// <summary>
		/// Stop the scanner when not visiible
		/// </summary>
		protected override void OnDisappearing()
		{
			if (zxing != null)
			{
				// Cleared so OnAppearing builds a fresh scanner when the page returns.
				_isScannerInitialized = false;
				zxing.IsAnalyzing = false;
				zxing.IsScanning = false;
				_ScanOnResult -= AutoScanPage__ScanOnResult;
			}
		}
	}
}
