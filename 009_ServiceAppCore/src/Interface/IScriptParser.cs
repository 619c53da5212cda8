/*
 * Declares parsing a script file at a path into VSI or SuperNova test script models, and reading
 * which model type the file holds.
 */
using System;
using ServiceApp.Core.Model;
using ServiceApp.Core.Common;

namespace ServiceApp.Core.Interface
{
    public interface IScriptParser
    {
        VSITestScripts VSIParseJson(String path);
        SuperNovaTestScripts SuperNovaParseJson(String path);
        TestScriptsModel GetModelType(String path);
    }
}
