using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;

namespace ServiceApp.Core.Controller
{
    /// <summary>
    /// Reads test scripts from device file storage; every method deserializes the same file name,
    /// taken from AppState.AppIdent.JsonFileName, under the given path.
    /// </summary>
    public class TestScriptParser : IScriptParser
    {
        /// <summary>
        /// Retrieves contents of the generic deserialized json
        /// </summary>
        /// <param name="path">The .json path of the file</param>
        /// <returns>An instance of TestScriptsModel</returns>
        public TestScriptsModel GetModelType(string path)
        {
            string textContent;
            // Starts from an empty model so a missing or empty file gives a default instance
            // instead of null.
            TestScriptsModel testScript = new TestScriptsModel();

            textContent = AppFactory.Resolve<IPlatformService>().ReadFile(path, AppState.AppIdent.JsonFileName, "TS");

            // Only null or empty text is skipped; whitespace or malformed JSON still reaches the
            // deserializer, which can return null or throw.
            if (!string.IsNullOrEmpty(textContent))
            {
                testScript = JsonConvert.DeserializeObject<TestScriptsModel>(textContent);
                return testScript;
            }
            return testScript;
        }

        /// <summary>
        /// Retrieves contents of VSI deserialized json
        /// </summary>
        /// <param name="path">The .json path of the file</param>
        /// <returns>VSITestScripts instance</returns>
        public VSITestScripts VSIParseJson(string path)
        {
            string textContent;
            VSITestScripts vsiTS = new VSITestScripts();
            // Same read as GetModelType with a different target type; the file is parsed again on
            // each call.
            textContent = AppFactory.Resolve<IPlatformService>().ReadFile(path, AppState.AppIdent.JsonFileName, "TS");
            if (!string.IsNullOrEmpty(textContent))
            {
                vsiTS = JsonConvert.DeserializeObject<VSITestScripts>(textContent);
                return vsiTS;
            }
            return vsiTS;
        }

        /// <summary>
        /// Retrieves contents of SuperNova deserialized json
        /// </summary>
        /// <param name="path">The .json path of the file</param>
        /// <returns>SuperNovaTestScripts instance</returns>
        public SuperNovaTestScripts SuperNovaParseJson(string path)
        {
            string textContent;
            SuperNovaTestScripts superNova = new SuperNovaTestScripts();
            // The "TS" argument is passed unchanged to ReadFile, matching the other two readers.
            textContent = AppFactory.Resolve<IPlatformService>().ReadFile(path, AppState.AppIdent.JsonFileName, "TS");
            if (!string.IsNullOrEmpty(textContent))
            {
                superNova = JsonConvert.DeserializeObject<SuperNovaTestScripts>(textContent);
                return superNova;
            }
            return superNova;
        }
    }
}
