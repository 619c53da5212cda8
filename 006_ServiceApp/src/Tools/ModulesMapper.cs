/*
 * Maps old program names to repository module names, and turns a ModuleInfo into a
 * ModuleInformationEvent with version "0.0.0", an empty fourth argument and the current local
 * time.
 */
using Service.Sdk.Models.Events;
using ServiceApp.Models;

namespace ServiceApp.Tools;

public class ModulesMapper
{
    private static readonly Dictionary<string, string> modules = new()
    {
        { "LanroVelWinAgent", "Service.Agent.Module" },
        { "LanroVelPluginUpdater", "Service.Configurator.Module" },
    };

    public static string GetModuleName(string moduleName)
    {
        // An unknown name throws KeyNotFoundException; TryInstallNewModule catches it and reports
        // the module as not installed.
        return modules[moduleName];
    }

    public static ModuleInformationEvent MapOldModuleInfoToModuleInformationEvent(ModuleInfo moduleInfo)
    {
        return new ModuleInformationEvent(
            moduleInfo.AssemblyId,
            moduleInfo.Name,
            "0.0.0",
            "",
            moduleInfo.SettingsJson,
            DateTime.Now
        );
    }
}
