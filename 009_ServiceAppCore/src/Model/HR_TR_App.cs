/*
 * Plain holder, with no SQLite attributes, for an app's name, serial and model numbers, version,
 * path, diagnostic status and date, all as strings.
 */
using System;

namespace ServiceApp.Core.Model
{
    public class HR_TR_App
    {
        /// <summary>
        /// App_Id is 1 unless set.
        /// </summary>
        public int App_Id { get; set; } = 1;
        public string App_Name { get; set; }
        public string Serial_Num { get; set; }
        public string Model_Num { get; set; }

        public string Version { get; set; }
        public string LocalPath { get; set; }
        public string Diag_Status { get; set; }
        public string Date { get; set; }

     }
}
