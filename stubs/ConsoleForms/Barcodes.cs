// Stand-in for the Android Forms renderer/platform (Xamarin.Forms.Platform.Android): the camera behind
// ZXingScannerView. A typed code is drawn as a barcode with the served ZXing.Net, in a format the
// view's options allow, and handed to the view as a camera frame from a device thread.
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using ZXing.Rendering;

namespace ConsoleForms
{
    internal static class Barcodes
    {
        public static string Scan(ZXingScannerView scanner, string code)
        {
            List<BarcodeFormat> allowed = scanner.Options?.PossibleFormats?.ToList() ?? new List<BarcodeFormat>();
            var formats = allowed.Where(f => (f & BarcodeFormat.All_1D) != 0).OrderBy(f => f != BarcodeFormat.CODE_128).ToList();
            if (formats.Count == 0)
            {
                formats.Add(allowed.Count > 0 && allowed.All(f => f == BarcodeFormat.QR_CODE) ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128);
            }
            foreach (BarcodeFormat format in formats)
            {
                PixelData picture;
                try
                {
                    var writer = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = 400, Height = format == BarcodeFormat.QR_CODE ? 400 : 120, Margin = 10 } };
                    picture = writer.Write(code);
                }
                catch (Exception)
                {
                    continue; // the code cannot be written in this format
                }
                var frame = new RGBLuminanceSource(picture.Pixels, picture.Width, picture.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                ConsolePlatform.InBackground(() =>
                {
                    if (scanner.ScanFrame(frame) == null)
                    {
                        Console.Out.WriteLine("(the scanner read nothing" + (scanner.IsScanning && scanner.IsAnalyzing ? ")" : ": it is not scanning)"));
                    }
                });
                return null;
            }
            return "(" + code + " cannot be written as " + string.Join(" or ", formats) + ")";
        }
    }
}
