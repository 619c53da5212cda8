/*
 * Plain data classes with only auto-properties and no behaviour. They cover a test-data container
 * with DTC entries and a DTC code table, and a test-script step with its display texts, details
 * and technician action. They also cover acceptance limits, request and response descriptors, and
 * language key-value pairs, all declared in the global namespace.
 */
using ServiceApp.Core.Model;

public class TestScriptsModel
{
    public string Model { get; set; }
}
public class Testdata
{
    public DTC[] DTC { get; set; }
    public Dtctable[] DTCTable { get; set; }
}

public class Testscript
{
    public int Step { get; set; }
    public TestDisplay TestDisplay { get; set; }
    public Testdetails TestDetails { get; set; }

    public Servicetechaction ServiceTechAction { get; set; }
}

public class Testdetails
{
    public string TestName { get; set; }
    public string DecriptionofTest { get; set; }
    public string Testcategory { get; set; }
    /// <summary>
    /// The test time is held as text; any arithmetic needs parsing first.
    /// </summary>
    public string TestTimeseconds { get; set; }
    public string TypeofAction { get; set; }

    public string Target { get; set; }

}

public class Servicetechaction
{
    public string UserInstruction { get; set; }
    public string ProductAction { get; set; }
}

public class TestDisplay
{
    public string TestPassDisplay { get; set; }
    public string TestFailDisplay { get; set; }
}

public class Acceptancecriteria
{
    /// <summary>
    /// All three limits are strings, so comparing them to measured values needs numeric parsing.
    /// </summary>
    public string AcceptableValues { get; set; }
    public string LowerAcceptanceTolerance { get; set; }
    public string UpperAcceptanceTolerance { get; set; }
}

public class Request
{
    /// <summary>
    /// Node, API, OPCode and Bytes are all kept as text, not as byte values.
    /// </summary>
    public string Node { get; set; }
    public string API { get; set; }
    public string OPCode { get; set; }
    public string Bytes { get; set; }
}

public class Response
{
    public string Valuename { get; set; }
    public string Unit { get; set; }
    /// <summary>
    /// Position and length are strings; using them as offsets into a payload needs parsing.
    /// </summary>
    public string BytePosition { get; set; }
    public string ByteLength { get; set; }
}

public class DtcDetails
{
    public string TestName { get; set; }
    public string Feature { get; set; }
}

public class Dtctable
{
    public string DTCCode { get; set; }
    public string DTCText { get; set; }
}
public class Languagedata
{
    public string Language { get; set; }
    public Datum[] Data { get; set; }
}

public class Datum
{
    /// <summary>
    /// Key and Value pair up one localized string within a Languagedata entry for its Language.
    /// </summary>
    public string Key { get; set; }
    public string Value { get; set; }
}
