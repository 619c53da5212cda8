// Stand-in for ZXing.Net.Mobile.Forms (no build for this platform here): the scanner view, its
// default overlay and the scanning options. There is no camera off a device: the host hands camera
// frames to ScanFrame, which decodes them with the served ZXing.Net in the formats the options
// allow, while the view is scanning and analyzing, and raises OnScanResult for a code it finds. As the
// platform renderers do, starting to scan starts the analysis, which IsAnalyzing then pauses and resumes.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (view, old, scanning) => ((ZXingScannerView)view).analyzing |= (bool)scanning);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true,
            propertyChanged: (view, old, analyzing) => ((ZXingScannerView)view).analyzing = (bool)analyzing);

        private bool analyzing = true;
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>Decodes one camera frame; a code found is raised through OnScanResult and returned.</summary>
        public Result ScanFrame(LuminanceSource frame)
        {
            if (!IsScanning || !analyzing)
            {
                return null;
            }
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = Options.PossibleFormats == null ? null : new List<BarcodeFormat>(Options.PossibleFormats);
            reader.Options.TryHarder = Options.TryHarder ?? false;
            var result = reader.Decode(frame);
            if (result != null)
            {
                OnScanResult?.Invoke(result);
            }
            return result;
        }
    }

    /// <summary>The text shown over the camera picture.</summary>
    public class ZXingDefaultOverlay : Grid
    {
        private readonly Label topLabel = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };

        public ZXingDefaultOverlay()
        {
            Children.Add(topLabel);
        }

        public string TopText
        {
            get => topLabel.Text;
            set => topLabel.Text = value;
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public IEnumerable<BarcodeFormat> PossibleFormats { get; set; }
        public bool? TryHarder { get; set; }
    }
}
