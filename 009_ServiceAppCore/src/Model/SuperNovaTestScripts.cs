/*
 * Object shape for a test script document: a model name, test data and language data.
 * SuperNovaTestdata extends Testdata with an array of script steps plus INIT and DEINIT entries,
 * which name the call that enables or disables PC control and its target. Each SuperNovaTestscript
 * extends Testscript and may carry project data, a variable read, acceptance criteria, a load
 * setting and a response.
 */
namespace ServiceApp.Core.Model
{
    public class SuperNovaTestScripts
    {
        public string Model { get; set; }
        public SuperNovaTestdata TestData { get; set; }
        public Languagedata[] LanguageData { get; set; }
    }

    public class SuperNovaTestdata : Testdata
    {
        public SuperNovaTestscript[] TestScripts { get; set; }
        public SuperNovaINIT[] INIT { get; set; }

        public SuperNovaDEINIT[] DEINIT { get; set; }
    }

    public class SuperNovaTestscript : Testscript
    {
        public GetProjectData GetProjectData { get; set; }

        public RequestSpecificVariable RequestSpecificVariable { get; set; }

        public Acceptancecriteria AcceptanceCriteria { get; set; }

        public SetLoad SetLoad { get; set; }

        public Response Response { get; set; } 

    }

    /// <summary>
    /// Board and project indexes are held as strings.
    /// </summary>
    public class GetProjectData
    {
        public string BoardIndex { get; set; }

        public string ProjectIndex { get; set; }

    }

    public class SetLoad
    {
        public string LoadId { get; set; }
        public string LoadData { get; set; }

    }

    /// <summary>
    /// Every field, including offset, byte order and timeout, is a string, so numbers and booleans
    /// must be parsed before use.
    /// </summary>
    public class RequestSpecificVariable
    {
        public string VariableId { get; set; }
        public string DataType { get; set; }
        public string Offset { get; set; }
        public string IsLittleEndian { get; set; }
        public string Timeout { get; set; }

    }

    public class SuperNovaINIT
    {
        public EnablePCControlFunction EnablePCControlFunction { get; set; }
    }

    public class EnablePCControlFunction
    {
        public string NTLAPIName { get; set; }
        public string Target { get; set; }
    }

    public class SuperNovaDEINIT
    {
        /// <summary>
        /// The disable call uses the same EnablePCControlFunction shape as the enable call.
        /// </summary>
        public EnablePCControlFunction DisablePCControlFunction { get; set; }
    }
}
