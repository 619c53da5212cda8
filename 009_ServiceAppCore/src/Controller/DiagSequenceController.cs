/*
 * Static helpers that a diagnostic sequence uses to talk to the appliance, record step results,
 * look up localized text and react to a lost device connection. Each call resolves its
 * service-module instance through AppFactory, and the request type decides whether a feedback
 * exchange, a one-way command or a bus read is made. Results go into shared static state:
 * _diagDetail is stamped and appended to DiagUtil.modelDiagDetailsList, and LangData and
 * LangDataDefault must be assigned before any text lookup. The appliance calls catch every
 * exception, log it and return null or false instead of throwing.
 */
using Newtonsoft.Json;
using TALVONIA;
using TALVONIA.OpcodesResultData;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace ServiceApp.Core.Controller
{
    /// <summary>
    /// Most members are static, so every instance and caller shares _db, _diagDetail and the
    /// language tables.
    /// </summary>
    public class DiagSequenceController
    {
        /// <summary>
        /// Each constructor call sets this field, so the latest instance decides which database
        /// every caller sees.
        /// </summary>
        public static IDb _db;
        /// <summary>
        /// This holds the current step's detail, and UpdateStatusInDb uses it without a null check,
        /// so it must be assigned first.
        /// </summary>
        public static ModelDiagDetail _diagDetail;
        /// <summary>
        /// GetLanguageText searches this active-language table first. Both this table and
        /// LangDataDefault are read through Length, so either being null throws.
        /// </summary>
        public static Datum[] LangData ;
        public static Datum[] LangDataDefault;
        
        public DiagSequenceController(IDb db = null)
        {
            // When no db is injected, the factory's database is used.
            _db = db ?? AppFactory.GetDb();
        }
        /// <summary>
        /// Records a step result by setting info and a status key on _diagDetail and then appending
        /// that object to DiagUtil.modelDiagDetailsList. Nothing in this body touches _db.
        /// </summary>
        public static void UpdateStatusInDb(TestStatus status, string info = "")
        {
            _diagDetail.ErrorDetail = info;
            // Success gives status_success and Failed gives status_error. Any other TestStatus
            // value falls through to status_skip.
            if (status == TestStatus.Success)
            {
                _diagDetail.Status = "status_success";
            }
            else if (status == TestStatus.Failed)
            { _diagDetail.Status = "status_error"; }
            else
            {
                _diagDetail.Status = "status_skip";
            }
            // Each call appends, so two calls for one step add two entries.
            DiagUtil.modelDiagDetailsList.Add(_diagDetail);
        }


        /// <summary>
        /// Sends the request and returns the requests.
        /// </summary>
        /// <returns>The request and get response.</returns>
        /// <param name="request">Request.</param>
        /// <param name="jsonResponse">Json response.</param>
        /// <param name="requestType">Request type.</param>
        public async Task<ServiceLibResponseData> SendReqAndGetRespAsync(ServiceLibRequestData request, ServiceLibResponseData jsonResponse, string requestType = "FBK")
        {
            AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);
            // The reveal helper is resolved again on each call, and it performs the actual send or
            // read.
            var revealhelper = (IRevealHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.REVEAL_HANDLER);
            // Matching ignores case, so "cmd" takes the CMD branch, while an unknown type such as
            // "READ" takes the default branch. A null requestType throws here.
            switch (requestType.ToUpperInvariant())
            {
                case "FBK":
                    // Only the FBK branch marks the response as feedback. The default branch sends
                    // the same way but leaves IsFeedback as the caller set it.
                    jsonResponse.IsFeedback = true;
                    return await revealhelper.SendReqAndGetRespAsync(request, jsonResponse);
                case "CMD":
                    // A command is sent without jsonResponse, and a monitor read below uses only
                    // jsonResponse and ignores request.
                    return await revealhelper.SendDataAsync(request);
                case "MONITOR":
                    return await revealhelper.ReadDataFromBus(jsonResponse);
                default:
                    return await revealhelper.SendReqAndGetRespAsync(request, jsonResponse);
            }
        }

        /// <summary>
        /// Logs the arguments, then asks the nucleus helper for the target's project data. Any
        /// exception is logged and becomes null, so callers must check for null.
        /// </summary>
        public static async Task<ProjectData> GetApplianceVersion(byte targetValue,string borderIndexVal, string projectIndexValue)
        {
            try
            {
                INucleusHelper nucleusHandler = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

                AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::GetApplianceVersion(),  GetProjectData() Started : targetValue- " + targetValue + ", borderIndexVal - " + borderIndexVal + ", projectIndexValue -  " + projectIndexValue);
                return await nucleusHandler.GetProjectData(targetValue,borderIndexVal,projectIndexValue);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("GetApplianceVersion Exception", e);
                return null;
            }

        }

        /// <summary>
        /// This method will trigger during the navigation.
        /// </summary>
        public static async Task ShowPage<T>(PageName pageName, T model)
        {
            INavigationService navigationService = AppFactory.Resolve<INavigationService>();
            await navigationService.ShowPage<T>(pageName, model);

        }
        public static async Task<ApplianceData> GetApplianceData()
        {
            try
            {
                INucleusHelper nucleusHandler = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);
                // Reads from the ACU target constant with the fixed value 2000. On an exception it
                // returns null instead of throwing.
                return await nucleusHandler.GetApplianceData(Constants.NucleusPlatformACUTarget, 2000);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("GetApplianceData Exception", e);
                return null;
            }

        }
        public static async Task<Boolean> SetApplianceData(string modelNumber, string serialNumber, byte numberOfBoards, byte target)
        {
            try
            {
                INucleusHelper nucleusHandler = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);
                // target is passed first to the helper although it is the last parameter here.
                // Because an exception also yields false, a false result cannot tell a thrown
                // error from a helper that returned false.
                return await nucleusHandler.SetApplianceData(target,modelNumber, serialNumber, numberOfBoards, 2000, true);
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SetApplianceData Exception", e);
                return false;
            }

            
        }
        /// <summary>
        /// Resolves a display string from the first LangData entry whose Key contains key, then the
        /// first such LangDataDefault entry, and otherwise key itself. Matching is by substring, so
        /// "NUM" would match an entry keyed "MODNUM", and the entry order decides which one wins.
        /// For example, with LangData empty and a default entry MODNUM → Model Number,
        /// GetLanguageText("MODNUM") returns "Model Number".
        /// </summary>
        public static string GetLanguageText(string key)
        {
            // If not found, the default data will taken from the datumdefault.
            string data = key;
            if (LangData.Length > 0)
            {
                // An entry with a null Key makes Contains throw, and so does a null key argument.
                Datum langData = LangData.Where(pair => (pair.Key.Contains(key))).FirstOrDefault();
                if (langData!=null)
                {
                    data = langData.Value;
                }
                else if (langData == null)
                {
                    //check in default
                    langData = LangDataDefault.Where(pair => (pair.Key.Contains(key))).FirstOrDefault();
                    if (langData != null)
                    {
                        data = langData.Value;
                    }

                }
                
            }
            else if (LangDataDefault.Length > 0)
            {
                // This branch is reached only when LangData is empty. If both tables are empty,
                // the key comes back unchanged.
                Datum langDataDefault = LangDataDefault.Where(pair => (pair.Key.Contains(key))).FirstOrDefault();
                if (langDataDefault != null)
                {
                    data = langDataDefault.Value;
                }

            }

            return data;

        }

        /// <summary>
        /// This method is async void, so callers can neither await it nor observe its errors. The
        /// three steps run on the main thread one after another: close the service module, clear
        /// popups, then warn the user.
        /// </summary>
        public async static void DeviceDisconnected()
        {
            try
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>

                {
                    // The close step is skipped when no DiagObj exists.
                    if (AppFactory.DiagObj != null)
                    {
                        await AppFactory.DiagObj.CloseServiceModule();
                    }
                });
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>

                {
                    await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
                });
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                    {                        
                        // ShowDiagnosisHomePage is passed as the popup's callback.
                        await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.DeviceDisConnection, ShowDiagnosisHomePage, true);
                    }
                );
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::DeviceDisconnected - Error", e);
                // On any failure the same disconnection warning is still shown, so the user is
                // told even when closing or clearing failed.
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.DeviceDisConnection, ShowDiagnosisHomePage, true);
                }
                   );

            }

        }

        public static void ShowDiagnosisHomePage()
        {
            // Drops the current pages and returns to the diagnosis home page.
            AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
        }

    }
}
