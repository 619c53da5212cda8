namespace ProgramAgentLib
{
    /// <summary>
    /// Receives the progress of a firmware flash.
    /// </summary>
    public interface IPAEngineProgress
    {
        void Report(PAEngineProgressArgs value);
    }
}
