/*
 * Declares the contract for running a diagnostic test sequence: starting it from a JSON path,
 * preparing the jump page and language-specific tests, executing and advancing steps, handling
 * manual fail, success and auto choices, and closing the service module.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel.DiagSequence;

namespace ServiceApp.Core.Interface
{
    public interface IDiag
    {
        Task Start(string jsonPath);

        Task SetJumbingPage();

        void SetTestBasedOnLanguage();

        Task ExecuteTest();

        /// <summary>
        /// Called without an argument, this passes TestStatus.Success.
        /// </summary>
        Task ProcessNextStep(TestStatus testStatus = TestStatus.Success);

        List<JumbTestModel> FillTestSteps();

        Task CloseServiceModule();

        Task ProcessManualFail();

        Task ProcessManualSuccess();

        Task ProcessManualAuto();

        Task<bool> GetAVMonitorData(PropertyDisplayPageViewModel model);

        Task<ServiceLibResponseData> SendReqAndGetRespAsync(ServiceLibRequestData request, ServiceLibResponseData jsonResponse, string requestType = "FBK");

        Task AutoAutoManualTalvoniaRequest();

    }
}
