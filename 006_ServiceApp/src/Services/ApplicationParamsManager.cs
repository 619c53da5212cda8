using Service.Sdk.Interface;
using Service.Sdk.Models;
using ServiceApp.Interfaces;

namespace ServiceApp.Services;

/// <summary>
/// Gives modules the application's flags as the stored config has them now.
/// </summary>
public class ApplicationParamsManager(IAppConfigRepository appConfigRepository) : IApplicationParamsManager
{
    public ApplicationParams GetApplicationParams()
    {
        var config = appConfigRepository.Load();
        return new ApplicationParams(config.IsParticipateInFocusGroup, config.IsWrf);
    }
}
