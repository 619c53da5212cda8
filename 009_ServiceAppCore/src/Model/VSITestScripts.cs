/*
 * Same document shape as the SuperNova scripts, for VSI. A VSITestscript adds acceptance criteria
 * with a check type, delivery and command-or-feedback strings, and a request and response. INIT
 * and DEINIT entries each wrap one Request.
 */
namespace ServiceApp.Core.Model
{
    public class VSITestScripts
    {
        public string Model { get; set; }
        public VSITestdata TestData { get; set; }
        public Languagedata[] LanguageData { get; set; }
    }

    public class VSITestdata : Testdata
    {
        public VSITestscript[] TestScripts { get; set; }
        public INIT[] INIT { get; set; }

        public DEINIT[] DEINIT { get; set; }
    }

    public class VSITestscript : Testscript
    {
        public VSIAcceptancecriteria AcceptanceCriteria { get; set; }

        public string IndigoDelivery { get; set; }

        public string CommandorFBKorMonitor { get; set; }

        public Request Request { get; set; }
        public VSIResponse Response { get; set; }
    }

    public class VSIAcceptancecriteria : Acceptancecriteria
    {
        public string CheckType { get; set; }

    }

    /// <summary>
    /// Adds the node, API and opcode, byte count, feedback type, a second byte position and length,
    /// and X and Y deltas, all held as strings that must be parsed before use.
    /// </summary>
    public class VSIResponse : Response
    {
        public string Node { get; set; }
        public string API { get; set; }
        public string OPCode { get; set; }
        public string Bytes { get; set; }
        public string Feedbackvaluetype { get; set; }
        public string BytePosition2 { get; set; }
        public string ByteLength2 { get; set; }
        public string DeltaX { get; set; }
        public string DeltaY { get; set; }
    }

    /// <summary>
    /// Pairs DtcDetails with the same request and response shapes that a test step uses.
    /// </summary>
    public class DTC
    {
        public DtcDetails DtcDetails { get; set; }
        public string CommandorFBKorMonitor { get; set; }
        public Request Request { get; set; }
        public VSIResponse Response { get; set; }
    }

    public class INIT
    {
        public Request Request { get; set; }
    }

    public class DEINIT
    {
        public Request Request { get; set; }
    }
}
