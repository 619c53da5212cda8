/*
 * Keeps only the most recent engine progress report. Report overwrites all four properties each
 * time, keeps no history and uses no locking.
 */
using ProgramAgentLib;


namespace TALVONIA.OpcodesResultData
{
    public class PAEngineProgress : IPAEngineProgress
    {
        /// <summary>
        /// FlashFirmware fills this with the remaining payload count, or with 100 when the watchdog
        /// reset send fails.
        /// </summary>
        public int Completion { get; set; }

        public string Status { get; set; }

        public long EllapsedTime { get; set; }

        public PAEngine.PA_STATE_TYPE State { get; set; }

        public void Report(PAEngineProgressArgs value)
        {
            this.Completion = value.Completion;
            this.Status = value.Status;
            this.EllapsedTime = value.EllapsedTime;
            this.State = value.State;
        }
    }
}
