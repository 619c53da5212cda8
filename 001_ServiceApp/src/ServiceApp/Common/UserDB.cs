using System;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using SQLite;
using Xamarin.Forms;
using Region = ServiceApp.Core.Model.Region;

namespace ServiceApp.Common
{
    /// <summary>
    /// The static database of the regions and languages the app offers (gstStatic.db3), at the
    /// platform's application database path. It is made once; a database already there is kept.
    /// </summary>
    public static class UserDB
    {
        public static void Initialize()
        {
            string path = DependencyService.Get<IPlatformService>().GetApplicationDBPath();
            using (var db = new SQLiteConnection(path))
            {
                db.CreateTable<Region>();
                db.CreateTable<LanguageModel>();
                if (db.Table<Region>().Count() > 0)
                {
                    return;
                }
                DateTime now = DateTime.Now;
                db.InsertAll(new[]
                {
                    NewRegion(Constants.RegionId.US, "North America", "NAR", "4", now),
                    NewRegion(Constants.RegionId.APAC, "Asia Pacific", "APAC", "6", now),
                    NewRegion(Constants.RegionId.CSA, "Central and South America", "CSA", "5", now),
                    NewRegion(Constants.RegionId.EMEA, "Europe, Middle East and Africa", "EMEA", "8", now),
                    NewRegion(Constants.RegionId.JPN, "Japan", "JPN", "7", now),
                });
                db.Insert(new LanguageModel { LangID = 1, LangName = "English", LangShortName = "en", LoadDate = now });
            }
        }

        /// <summary>
        /// A barcode is the 12-digit model number followed by the 12-digit serial number.
        /// </summary>
        private static Region NewRegion(Constants.RegionId id, string name, string shortName, string barcodeStart, DateTime now)
        {
            return new Region
            {
                RegionID = (int)id,
                RegionName = name,
                RegionShortName = shortName,
                BarCodeStartsWith = barcodeStart,
                BarCodeModelLength = 12,
                BarCodeMaxLength = 24,
                LoadDate = now
            };
        }
    }
}
