/*
 * Supplies the ApplicationParams flags for the running application.
 */
using Service.Sdk.Models;

namespace Service.Sdk.Interface;

public interface IApplicationParamsManager
{
    ApplicationParams GetApplicationParams();
}
