/*
 * Plain record of one diagnostic step's name, time and status; Diag_Id starts at 1.
 */
namespace ServiceApp.Core.Model
{
    public class DY_Diag_Report
    {
        public int Diag_Id { get; set; } = 1;
        public int App_Id { get; set; }
        public int Step { get; set; }
        public string StepName { get; set; }
        public int Step_Time { get; set; }
        public int Status { get; set; }
    }
}
