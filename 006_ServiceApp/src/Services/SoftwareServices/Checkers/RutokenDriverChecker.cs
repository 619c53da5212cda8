/*
 * Reports the Rutoken driver as present when its control panel executable exists at either of two
 * fixed Windows paths. When it is not present, Install is offered.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Класс для проверки драйверов Rutoken
/// </summary>
public class RutokenDriverChecker : ISoftwareChecker
{
    private static readonly string[] PossiblePaths =
    [
        @"C:\Windows\System32\Aktiv Co\rtControl_Panel\rtcontrol_panel.exe",
        @"C:\Windows\System\Aktiv Co\rtControl_Panel\rtcontrol_panel.exe"
    ];

    public async Task<ServiceApp.Models.Software> Check()
    {
        return await Task.Run(() =>
        {
            var isInstalled = CheckDefaultPaths();

            return new ServiceApp.Models.Software
            {
                Type = SoftwareType.RutokenDriver,
                Class = SoftwareClass.Software,
                Name = "Rutoken",
                Description = "Драйверы для устройств аппаратной криптографии",
                Status = isInstalled ? SoftwareStatus.Success : SoftwareStatus.Warning,
                AvailableActions = isInstalled ?  SoftwareAction.None : SoftwareAction.Install,
                InstallationIsPossible = false,
            };
        });
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        // No custom location applies here; the result is a completed task with null.
        return Task.FromResult<ServiceApp.Models.Software>(null);
    }

    private bool CheckDefaultPaths()
    {
        try
        {
            // Any stops at the first existing file. File.Exists returns false instead of throwing
            // on bad paths or denied access, and the catch turns any other error into not
            // installed.
            return PossiblePaths.Any(File.Exists);
        }
        catch
        {
            return false;
        }
    }
}
