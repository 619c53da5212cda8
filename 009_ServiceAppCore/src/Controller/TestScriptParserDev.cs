using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System.IO;
using System.Reflection;

namespace ServiceApp.Core.Controller
{
    /// <summary>
    /// Development variant: the generic model still comes from device storage, while both
    /// product-family methods ignore their argument and return the bundled sample.
    /// </summary>
    public class TestScriptParserDev : IScriptParser
    {
        /// <summary>
        /// Retrieves contents of the generic deserialized json
        /// </summary>
        /// <param name="path">The .json path of the file</param>
        /// <returns>An instance of TestScriptsModel</returns>
        public TestScriptsModel GetModelType(string path)
        {
            string textContent;
            TestScriptsModel testScriptModelObj = new TestScriptsModel();

            textContent = AppFactory.Resolve<IPlatformService>().ReadFile(path, AppState.AppIdent.JsonFileName, "TS");

            if (!string.IsNullOrEmpty(textContent))
            {
                testScriptModelObj = JsonConvert.DeserializeObject<TestScriptsModel>(textContent);
                return testScriptModelObj;
            }
            return testScriptModelObj;
        }

        /// <summary>
        /// Retrieves contents of the embedded sample json as SuperNova test scripts
        /// </summary>
        /// <param name="modelNo">The model number (not used)</param>
        /// <returns>SuperNovaTestScripts instance</returns>
        public SuperNovaTestScripts SuperNovaParseJson(string modelNo)
        {
            Assembly asm = typeof(SuperNovaTestScripts).GetTypeInfo().Assembly;
            SuperNovaTestScripts superNovaTestScriptsObj = new SuperNovaTestScripts();
            // The resource name is the default namespace plus the file name; if it does not match,
            // GetManifestResourceStream returns null and the StreamReader constructor throws.
            using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("ServiceApp.Core.sampleTestScript.json")))
            {
                // The initial empty instance is always replaced here, so a JSON literal null would
                // produce a null result.
                superNovaTestScriptsObj = JsonConvert.DeserializeObject<SuperNovaTestScripts>(sr.ReadToEnd());
            }
            return superNovaTestScriptsObj;
        }

        /// <summary>
        /// Retrieves contents of the embedded sample json as VSI test scripts
        /// </summary>
        /// <param name="path">The .json path of the file (not used)</param>
        /// <returns>VSITestScripts instance</returns>
        public VSITestScripts VSIParseJson(string path)
        {
            Assembly asm = typeof(VSITestScripts).GetTypeInfo().Assembly;
            VSITestScripts vsiTestScriptsObj = new VSITestScripts();
            // Reads the same sample resource as SuperNovaParseJson, so one file has to deserialize
            // into both script types.
            using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("ServiceApp.Core.sampleTestScript.json")))
            {
                vsiTestScriptsObj = JsonConvert.DeserializeObject<VSITestScripts>(sr.ReadToEnd());
            }
            return vsiTestScriptsObj;
        }
    }
}
