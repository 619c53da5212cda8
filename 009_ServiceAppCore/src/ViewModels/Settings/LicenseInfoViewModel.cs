/*
 * Supplies the list of third-party libraries the app credits, and a command that opens a link
 * through the launcher service. Each LicenseInfo entry is built from four strings: a library name,
 * a license identifier such as MIT or Apache-2.0, and two links. The view can pass one of a row's
 * links as a Uri to OpenUriCommand, which hands it to the launcher unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class LicenseInfoViewModel : MvxViewModel
    {
        /// <summary>
        /// Used only by OpenUri.
        /// </summary>
        private readonly ILauncherService launcherService;

        public LicenseInfoViewModel(ILauncherService launcherService)
        {
            this.launcherService = launcherService;
        }

        /// <summary>
        /// Each read creates a new MvxAsyncCommand. Two reads give two separate instances that
        /// behave the same.
        /// </summary>
        public IMvxCommand<Uri> OpenUriCommand
        {
            get
            {
                return new MvxAsyncCommand<Uri>(OpenUri);
            }
        }

        /// <summary>
        /// Each read builds a new list of fifteen entries, ordered alphabetically by library name.
        /// </summary>
        public IList<LicenseInfo> LicenseInfo
        {
            get
            {
                // To credit another library, add one entry here and keep the alphabetical order.
                // The list is not cached, so changes made to a returned list are lost on the next
                // read.
                return new List<LicenseInfo>
                {
                    new LicenseInfo
                    (
                        "Acr.Settings",
                        "MIT",
                        "https://github.com/aritchie/settings",
                        "https://raw.githubusercontent.com/aritchie/settings/master/LICENSE.md"
                    ),
                    new LicenseInfo
                    (
                        "Acr.Support",
                        "MS-PL",
                        "https://github.com/aritchie/support",
                        "https://opensource.org/licenses/ms-pl.html"),
                    new LicenseInfo
                    (
                        "Acr.UserDialogs",
                        "MIT",
                        "https://github.com/aritchie/userdialogs",
                        "https://raw.githubusercontent.com/aritchie/userdialogs/master/LICENSE.md"
                    ),
                    new LicenseInfo
                    (
                        "BTProgressHUD",
                        "Apache-2.0",
                        "https://github.com/nicwise/BTProgressHUD",
                        "https://raw.githubusercontent.com/redth-org/BTProgressHUD/master/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "LightCompressor",
                        "Apache-2.0",
                        "https://github.com/AbedElazizShe/LightCompressor",
                        "https://raw.githubusercontent.com/AbedElazizShe/LightCompressor/master/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "Microsoft.AppCenter",
                        "MIT",
                        "https://github.com/microsoft/appcenter-sdk-dotnet",
                        "https://raw.githubusercontent.com/microsoft/appcenter-sdk-dotnet/develop/license.txt"
                    ),
                    new LicenseInfo
                    (
                        "Microsoft.Extensions.Caching.Memory",
                        "MIT",
                        "https://asp.net",
                        "https://raw.githubusercontent.com/dotnet/extensions/master/LICENSE.txt"
                    ),
                    new LicenseInfo
                    (
                        "MvvmCross",
                        "MS-PL",
                        "https://mvvmcross.com",
                        "https://raw.githubusercontent.com/MvvmCross/MvvmCross/develop/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "NetStandard.Library",
                        "MIT",
                        "https://dot.net",
                        "https://raw.githubusercontent.com/dotnet/standard/master/LICENSE.TXT"
                    ),
                    new LicenseInfo
                    (
                        "Newtonsoft.Json",
                        "MIT",
                        "https://newtonsoft.com",
                        "https://raw.githubusercontent.com/JamesNK/Newtonsoft.Json/master/LICENSE.md"
                    ),
                    new LicenseInfo
                    (
                        "Xamarin.Android",
                        "MIT",
                        "https://github.com/xamarin/xamarin-android",
                        "https://raw.githubusercontent.com/xamarin/xamarin-android/master/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "Xamarin.Essentials",
                        "MIT",
                        "https://github.com/xamarin/Essentials",
                        "https://raw.githubusercontent.com/xamarin/Essentials/master/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "Xamarin.Firebase",
                        "MIT",
                        "https://github.com/xamarin/GooglePlayServicesComponents",
                        "https://github.com/xamarin/GooglePlayServicesComponents/blob/master/LICENSE.md"
                    ),
                    new LicenseInfo
                    (
                        "Xamarin.Forms",
                        "MIT",
                        "https://xamarin.com/forms",
                        "https://raw.githubusercontent.com/xamarin/Xamarin.Forms/master/LICENSE"
                    ),
                    new LicenseInfo
                    (
                        "ZXing.Net.Mobile",
                        "Apache-2.0",
                        "https://github.com/Redth/ZXing.Net.Mobile",
                        "https://raw.githubusercontent.com/Redth/ZXing.Net.Mobile/master/LICENSE.txt"
                    )
                };
            }
        }

        /// <summary>
        /// Uses the launcher's one-argument OpenUri, unlike the privacy link, which passes
        /// BrowserLaunchMode.SystemPreferred.
        /// </summary>
        private Task OpenUri(Uri uri)
        {
            return launcherService.OpenUri(uri);
        }
    }
}
