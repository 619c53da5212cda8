/*
 * Keeps the app's chosen region and the list of known regions, and checks scanned model and serial
 * numbers against each region's barcode rules. InitializeRegion copies the stored region
 * preference into AppState.Region and, when the static database knows that region, into
 * AppState.RegionId. CheckRegion opens a region popup when no preference is stored. The popup's OK
 * callback shows a confirmation alert, and confirming it sets AppFactory.RegionTrue and creates a
 * FullRegionDownloadViewModel. SetRegionData fills the static RegionList that the barcode checks
 * search, so those checks return 0 or false until it has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel;
using Xamarin.Forms;
using Language = ServiceApp.Core.Resources.Strings.LocalizationResource;
using Region = ServiceApp.Core.Model.Region;

namespace ServiceApp.Core.Common
{
    public class RegionHandler
    {
        /// <summary>
        /// This static cache is shared by every lookup below. SetRegionData replaces it wholesale,
        /// and only when the database returns at least one region.
        /// </summary>
        public static List<Region> RegionList = new List<Region>();

        /// <summary>
        /// Only the first stored preference is read. A null Value on it throws from Equals, and
        /// when the region lookup finds nothing, AppState.RegionId keeps its earlier value.
        /// </summary>
        public static async Task InitializeRegion()
        {
            List<Preference> prefList = await AppFactory.GetDb().GetPreferenceValue(Constants.REGION);

            if (prefList != null && prefList.Count > 0 && !prefList[0].Value.Equals(string.Empty))
            {
                AppState.Region = prefList[0].Value;
                List<Region> reg = await AppFactory.GetStaticDb().GetRegionAsync(AppState.Region);

                if (reg != null && reg.Count > 0 && !reg[0].RegionName.Equals(string.Empty))
                {
                    AppState.RegionId = reg[0].RegionID;
                }
            }
        }

        public static async Task CheckRegion()
        {
            List<Preference> prefList = await AppFactory.GetDb().GetPreferenceValue(Constants.REGION);

            // A null list shows no popup, and so does a list with any entry, even one with an
            // empty value.
            if (prefList != null && prefList.Count == 0)
            {
                await AppFactory.Resolve<IPopupService>().ShowRegionPopup(Language.SelectRegin, RegionOkCall);
            }
        }

        static void RegionOkCall()
        {
            // The confirmation alert is raised through InvokeOnMainThread, so this callback may
            // itself run on any thread.
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().ShowRegionConfirmationAlert(Language.DownloadsTitle, Language.Synchronizelabel, OkConfirmation, null);
            });
        }

        static void OkConfirmation()
        {
            AppFactory.RegionTrue = true;
            // This method does not store the new view model anywhere.
            var fullRegionDownload = new FullRegionDownloadViewModel();
        }

        /// <summary>
        /// As async void, this method can't be awaited, so RegionList may still hold its earlier
        /// contents just after the call. A result with no regions leaves the earlier list in place,
        /// and a faulted query throws inside the continuation.
        /// </summary>
        public static async void SetRegionData()
        {
            await AppFactory.GetStaticDb().GetAllRegionAsync().ContinueWith((t) =>
            {
                if (t.Result.Count > 0)
                {
                    RegionList = t.Result;
                }
            });
        }

        static Region GetRegionWithRegionShortName(string regionShortName)
        {
            if (!string.IsNullOrEmpty(regionShortName) && RegionList != null)
            {
                // The match is exact and case-sensitive, and SingleOrDefault throws
                // InvalidOperationException if two regions share the short name.
                return RegionList.SingleOrDefault(r => r.RegionShortName == regionShortName);
            }
            return null;
        }

        public static int GetRegionModelNoLength(string modelNumber, string regionShortName)
        {
            if (!string.IsNullOrEmpty(modelNumber) && !string.IsNullOrEmpty(regionShortName))
            {
                var r = GetRegionWithRegionShortName(regionShortName);
                if (r != null)
                {
                    var modelLength = 0;

                    // Only the five listed region ids can yield a length; any other id returns 0.
                    switch (r.RegionID)
                    {
                        case (int)Constants.RegionId.APAC:
                        case (int)Constants.RegionId.CSA:
                        case (int)Constants.RegionId.EMEA:
                        case (int) Constants.RegionId.JPN:
                            case (int)Constants.RegionId.US:
                            // Example: with BarCodeStartsWith "9", BarCodeMaxLength 13 and
                            // BarCodeModelLength 10, a 13-character scan that starts with "9"
                            // returns 10, and a 12-character one returns 0.
                            if (GetScanResultForEmea(r.BarCodeStartsWith, r.BarCodeMaxLength, modelNumber))
                                modelLength = r.BarCodeModelLength;
                            break;
                        default:
                            GetScanResultForEmea(r.BarCodeStartsWith, r.BarCodeMaxLength, modelNumber);
                            break;
                    }
                    return modelLength;
                }
            }
            return 0;
        }

        static bool GetScanResultForEmea(string startsWith, int barcodeMaxLength, string result)
        {
            // All of these must hold: a prefix and a positive maximum are set, the scan begins
            // with the prefix (a culture-sensitive StartsWith), and its length equals the maximum
            // exactly.
            if (!string.IsNullOrEmpty(startsWith) && barcodeMaxLength > 0 &&
               !string.IsNullOrEmpty(result) && result.StartsWith(startsWith) &&
               result.Length == barcodeMaxLength)
            {
                return true;
            }
            return false;
        }


        public static string GetModelFromBarcodeResult(string input, int regionModelLength)
        {
            if (!string.IsNullOrEmpty(input) && regionModelLength > 0)
            {
                // Example: "ABCDEFG" with length 3 gives "ABC". A shorter input, a null or empty
                // input, or a length of 0 or less comes back unchanged.
                if (input.Length >= regionModelLength)
                {
                    return input.Substring(0, regionModelLength);
                }
                else
                {
                    return input;
                }
            }
            return input;
        }

        public static bool ValidateModelNumber(string modelNo, string regionShortName)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(modelNo) && !string.IsNullOrEmpty(regionShortName))
            {
                var r = GetRegionWithRegionShortName(regionShortName);

                if (r != null)
                {
                    switch (r.RegionID)
                    {
                        case (int)Constants.RegionId.APAC:
                        case (int)Constants.RegionId.CSA:
                        case (int)Constants.RegionId.EMEA:
                        case (int)Constants.RegionId.JPN:
                        case (int)Constants.RegionId.US:
                            // The model must be all digits, start with the region's prefix and be
                            // exactly BarCodeModelLength long. With prefix "9" and length 10,
                            // "9123456789" passes and "912345678A" fails; a null prefix makes
                            // StartsWith throw.
                            if (DiagUtil.IsAllDigits(modelNo) && modelNo.StartsWith(r.BarCodeStartsWith)
                                && modelNo.Length == r.BarCodeModelLength)
                                result = true;
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            return result;
        }

        public static bool ValidateSerialNumber(string serialNumber, string regionShortName)
        {
            bool result = false;
            // A null regionShortName just yields false, but serialNumber is not null-checked, so a
            // null serial number throws for the listed regions.
            var r = GetRegionWithRegionShortName(regionShortName);

            if (r != null)
            {
                switch (r.RegionID)
                {
                    case (int)Constants.RegionId.APAC:
                    case (int)Constants.RegionId.CSA:
                    case (int)Constants.RegionId.EMEA:
                    case (int)Constants.RegionId.JPN:
                    case (int)Constants.RegionId.US:
                        // Example: "123456789012" passes; 11 or 13 digits, or any letter, fails.
                        if (serialNumber.Length == 12 && DiagUtil.IsAllDigits(serialNumber))
                            result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }
    }
}
