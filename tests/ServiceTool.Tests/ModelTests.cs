/*
 * Checks that the model list and barcode scanning respect the stored region. Download writes a
 * model import and its region mapping straight into the app's database. The region preference is
 * then set, and the app is started at Home so the diagnostics list and the Automatic tab's scanner
 * read those rows.
 */
using System;
using ConsoleForms;
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.View.DiagSequence;
using TestHelpers;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    [Collection("ServiceTool")]
    public class ModelTests
    {
        /// <summary>
        /// A model downloaded for a region, stored as the region download stores it.
        /// </summary>
        static void Download(string modelNo, Constants.RegionId region)
        {
            // The map row links to model.ModelImportId as it stands after the insert.
            var model = new ModelImport { ModelNo = modelNo, Description = "Dishwasher " + modelNo, Hash = "1", ImportStatus = true, ImportDate = DateTime.Now };
            // Wait() ensures the rows are written before the app starts.
            AppFactory.GetDb().InsertModelImportDataAsync(model).Wait();
            AppFactory.GetDb().InsertRegionModelMapAsync(new RegionModelMap { ModelImportId = model.ModelImportId, RegionID = (int)region, MapLoadDate = DateTime.Now }).Wait();
        }

        [Fact]
        public void DiagnosticsListsTheModelsOfTheRegionOnly()
        {
            ServiceToolApp.SetPreference(Constants.REGION, "EMEA");
            // Two models, one per region; only the EMEA one may appear.
            Download("851111111111", Constants.RegionId.EMEA);
            Download("411111111111", Constants.RegionId.US);
            ServiceToolApp.StartAtHome();

            // WaitFor polls the screen for up to 5000 ms, since the list may show up later than
            // the start.
            string screen = ServiceToolApp.WaitFor("851111111111");
            Assert.DoesNotContain("411111111111", screen);
        }

        [Fact]
        public void ScannedBarcodeOfTheRegionOpensItsModelAndAnotherIsRefused()
        {
            ServiceToolApp.SetPreference(Constants.REGION, "EMEA");
            Download("852222222222", Constants.RegionId.EMEA);
            ServiceToolApp.StartAtHome();
            ConsolePlatform.Execute("tab Automatic");

            // A 24-digit scan whose first 12 digits are a model not downloaded for EMEA is refused
            // with a popup.
            ConsolePlatform.Execute("scan 422222222222000000000000");
            Assert.Contains("Scanned value 422222222222000000000000 This does not seem to be a valid model number.", ServiceToolApp.WaitFor("-- popup --"));
            ConsolePlatform.Execute("tap OK");
            ConsolePlatform.Execute("scan 852222222222000000000000");

            // The model name is the scan's first 12 digits: 852222222222000000000000 gives
            // 852222222222.
            Assert.True(Poll.Until(() => ServiceToolApp.Top() is DiagHomePage, 5000));
            Assert.Equal("852222222222", AppState.AppIdent.ModelName);
        }
    }
}
